/*
 * Exception for message access failures that carries a MessageAccessError code. Constructors
 * without an error argument set the code to Unspecified, and the private setter fixes it once the
 * exception is constructed.
 */
namespace Peldera.MessageAccessInfra.Exceptions;

public sealed class MessageAccessException : Exception
{
    public MessageAccessError ErrorCode { get; private set; }

    public MessageAccessException()
    {
        ErrorCode = MessageAccessError.Unspecified;
    }

    public MessageAccessException(string message) : base(message)
    {
        ErrorCode = MessageAccessError.Unspecified;
    }

    public MessageAccessException(string message, Exception innerException) : base(message, innerException)
    {
        ErrorCode = MessageAccessError.Unspecified;
    }

    /// <summary>
    /// Leaves the base message as the framework's default text, so the error code is the main
    /// detail.
    /// </summary>
    public MessageAccessException(MessageAccessError error)
    {
        ErrorCode = error;
    }

    public MessageAccessException(MessageAccessError error, string message) : base(message)
    {
        ErrorCode = error;
    }
    public MessageAccessException(MessageAccessError error, string message, Exception innerException) : base(message,
        innerException)
    {
        ErrorCode = error;
    }
}
