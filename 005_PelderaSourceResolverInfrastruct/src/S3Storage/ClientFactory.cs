/*
 * Creates the S3 client. It uses the SDK's default setup unless the storage configuration asks for
 * MinIO, in which case it builds a client for a local S3-compatible server. Any failure while
 * building the client is rethrown as S3StorageServiceException with the client-creation error
 * code.
 */
using Amazon;
using Amazon.S3;
using Amazon.S3.Util;
using Peldera.SourceResolver.Infrastructure.S3Storage.Exceptions;

namespace Peldera.SourceResolver.Infrastructure.S3Storage;

internal sealed class ClientFactory : IClientFactory<IAmazonS3>
{
    private readonly ILocalStorageServiceConfiguration _configuration;
    private readonly IStorageConfig _storageConfig;

    public ClientFactory(
        ILocalStorageServiceConfiguration configuration,
        IStorageConfig storageConfig)
    {
        _configuration = configuration;
        _storageConfig = storageConfig;
    }

    public IAmazonS3 CreateClient()
    {
        try
        {
            if (!IsLocalS3Service())
            {
                // The parameterless constructor leaves region and credentials to the SDK's own
                // default configuration.
                return new AmazonS3Client();
            }

            // Path-style addressing puts the bucket name in the URL path instead of the host name.
            var config = new AmazonS3Config
            {
                RegionEndpoint = RegionEndpoint.GetBySystemName(_configuration.LocalRegion),
                ForcePathStyle = true
            };

            // With no server URL set, only the region chosen above decides where requests go.
            if (!string.IsNullOrWhiteSpace(_configuration.LocalServerUrl))
            {
                config.ServiceURL = _configuration.LocalServerUrl;
            }

            return new AmazonS3Client(_configuration.LocalAccessKey, _configuration.LocalSecretKey, config);
        }
        catch (S3StorageServiceException)
        {
            // Exceptions that are already wrapped pass through unchanged, so they are not nested a
            // second time.
            throw;
        }
        catch (Exception ex)
        {
            throw new S3StorageServiceException(
                S3StorageServiceError.CreateS3ClientError,
                "An error occurred while creating the AmazonS3Client.",
                ex);
        }
    }

    public bool IsLocalS3Service()
    {
        return _storageConfig.UseMinioStorage;
    }
}
