/*
 * Reports success or failure with a reason; the private constructor leaves the two factory methods
 * as the only way to build one, successes having a null reason.
 */
namespace Peldera.Infra;

public sealed class OperationResult
{
    public bool Succeeded { get; }

    public string Reason { get; }

    private OperationResult(bool succeeded, string reason)
    {
        Succeeded = succeeded;
        Reason = reason;
    }

    public static OperationResult GetSucceedOperationResult()
    {
        return new OperationResult(succeeded: true, reason: null);
    }

    public static OperationResult GetFailedOperationResult(string reason)
    {
        return new OperationResult(succeeded: false, reason: reason);
    }
}
