/*
 * Creates storage clients and reports whether the target is a local service.
 */
using Amazon.S3;

namespace Peldera.SourceResolver.Infrastructure.S3Storage
{
    public interface IClientFactory<TClient>
    {
        TClient CreateClient();

        bool IsLocalS3Service();
    }
}
