/*
 * Immutable outcome of a command: its output, error text and exit code, with Success derived as
 * exit code zero.
 */
namespace Peldera.SourceResolver.CommandExecution;

public sealed class CommandResult
{
    public bool Success { get; }
    public int ExitCode { get; }
    public string Error { get; }
    public string Output { get; }

    public CommandResult()
        : this(string.Empty, string.Empty, 0) { }

    public CommandResult(string output, string error, int exitCode)
    {
        Output = output;
        Error = error;
        ExitCode = exitCode;
        Success = exitCode == 0;
    }

    /// <summary>
    /// Chains to the parameterless constructor, so Error is empty, ExitCode is 0 and Success is
    /// true.
    /// </summary>
    public CommandResult(string output)
        : this() => Output = output;
}
