/*
 * Sorts storage service failures by operation, with Unspecified as the zero default value.
 */
namespace Peldera.SourceResolver.Infrastructure.S3Storage.Exceptions
{
    public enum S3StorageServiceError
    {
        Unspecified,
        AmazonS3Error,
        CreateS3ClientError,
        GetObjectError,
        UploadObjectError,
        GenerateLinkError,
        DeleteObjectError,
        BucketError
    }
}
