/*
 * Exception that carries a message and the inner exception that caused it.
 */
namespace Peldera.Infra.Exceptions;

public class StorageException : Exception
{
    public StorageException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
