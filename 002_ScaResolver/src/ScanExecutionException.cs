/*
 * An exception that pairs its message, and optionally an inner cause, with an ErrorCodes value;
 * the parameterless constructor leaves ErrorCode at its type's default value.
 */
using System;
using ErrorCodes = ScaResolver.ErrorCodes;

namespace ScaResolver;

[Serializable]
public class ScanExecutionException : Exception
{
    public ScanExecutionException()
    {
    }

    public ScanExecutionException(string message, ErrorCodes errorCode)
        : base(message)
    {
        ErrorCode = errorCode;
    }

    public ScanExecutionException(string message, ErrorCodes errorCode, Exception inner)
        : base(message, inner)
    {
        ErrorCode = errorCode;
    }

    public ErrorCodes ErrorCode { get; }
}
