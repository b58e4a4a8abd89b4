/*
 * Exception raised by the S3 storage code. It carries an S3StorageServiceError code beside the
 * usual message and inner exception. Constructors that take no code set it to Unspecified, so
 * every instance has a code to read.
 */
namespace Peldera.SourceResolver.Infrastructure.S3Storage.Exceptions;

public sealed class S3StorageServiceException : Exception
{
    /// <summary>
    /// Lets catch blocks tell failures apart without parsing the message text.
    /// </summary>
    public S3StorageServiceError ErrorCode { get; }

    public S3StorageServiceException()
    {
        ErrorCode = S3StorageServiceError.Unspecified;
    }

    public S3StorageServiceException(string message) : base(message)
    {
        ErrorCode = S3StorageServiceError.Unspecified;
    }

    public S3StorageServiceException(string message, Exception innerException) : base(message, innerException)
    {
        ErrorCode = S3StorageServiceError.Unspecified;
    }

    public S3StorageServiceException(S3StorageServiceError error)
    {
        ErrorCode = error;
    }

    public S3StorageServiceException(S3StorageServiceError error, string message) : base(message)
    {
        ErrorCode = error;
    }

    public S3StorageServiceException(S3StorageServiceError error, string message, Exception innerException) : base(
        message, innerException)
    {
        ErrorCode = error;
    }
}
