/*
 * Bucket name and the local region, server URL and access key pair.
 */
namespace Peldera.Infra;

public interface IMinioStorageConfiguration
{
    string BucketName { get; }
    string LocalRegion { get; }
    string LocalServerUrl { get; }
    string LocalAccessKey { get; }
    string LocalSecretKey { get; }
}
