/*
 * Exposes a downloaded S3 object as a remote file, taking its stream and key straight from the
 * response. Disposing the file disposes the response and its stream.
 */
using Amazon.S3.Model;
using Peldera.Infra;

namespace Peldera.SourceResolver.Infrastructure.S3Storage;

public sealed class S3StorageFile : IRemoteFile, IDisposable
{
    private readonly GetObjectResponse _s3Response;

    public S3StorageFile(GetObjectResponse s3Response)
    {
        _s3Response = s3Response;
    }

    public Stream Stream => _s3Response.ResponseStream;
    public string RelativeFilePath => _s3Response.Key;

    public void Dispose()
    {
        _s3Response?.Dispose();
    }
}
