/*
 * Implements the storage service interface with members that each throw NotImplementedException,
 * mostly using DefaultMessage. Callers therefore fail at once instead of getting an empty or
 * default result. The stub holds no state and never touches S3.
 */
using Peldera.Infra;

namespace Peldera.SourceResolver.Infrastructure.S3Storage.Stubs;

public sealed class S3StorageServiceStub : IS3StorageService
{
    /// <summary>
    /// Shared message that names the missing Autofac registration as the cause.
    /// </summary>
    private const string DefaultMessage = "Storage dependencies are not registered in Autofac.";

    public Task<IReadOnlyCollection<string>> GetDirectoriesListAsync(
        string relativePath,
        string bucketName,
        int listObjectsMaxKeys,
        CancellationToken cancellationToken = default)
    {
        // These methods are not async, so the exception is thrown at the call itself, not when the
        // returned task is awaited.
        throw new NotImplementedException(DefaultMessage);
    }

    public Task<Maybe<IRemoteFile>> GetFileAsync(
        string relativePath,
        string bucketName,
        CancellationToken cancellationToken = default)
    {
        throw new NotImplementedException(DefaultMessage);
    }

    public Task<bool> ExistAsync(string relativePath, string bucketName, CancellationToken cancellationToken = default)
    {
        throw new NotImplementedException(DefaultMessage);
    }

    public Task<Maybe<Stream>> GetFileStreamAsync(
        string relativePath,
        string bucketName,
        CancellationToken cancellationToken = default)
    {
        throw new NotImplementedException(DefaultMessage);
    }

    public Task UploadFileAsync(
        Stream content,
        string relativePath,
        string bucketName,
        bool overwrite = false,
        bool isPublic = false,
        CancellationToken cancellationToken = default)
    {
        // The content stream is neither read nor disposed here.
        throw new NotImplementedException(DefaultMessage);
    }

    public Task UploadObjectAsync(
        string data,
        string relativePath,
        string bucketName,
        bool overwrite = false,
        CancellationToken cancellationToken = default)
    {
        throw new NotImplementedException(DefaultMessage);
    }

    public Task UploadObjectAsync(
        byte[] data,
        string relativePath,
        string bucketName,
        bool overwrite = false,
        CancellationToken cancellationToken = default)
    {
        throw new NotImplementedException(DefaultMessage);
    }

    public Task<bool> CopyFileAsync(
        string relativePath,
        string destRelativePath,
        string sourceBucketName,
        string destinationBucketName,
        bool overwrite = false,
        CancellationToken cancellationToken = default)
    {
        // No existence checks run, so the overwrite flag has no effect.
        throw new NotImplementedException(DefaultMessage);
    }

    public Task<bool> DeleteFileAsync(
        string relativePath,
        string bucketName,
        CancellationToken cancellationToken = default)
    {
        throw new NotImplementedException(DefaultMessage);
    }

    public Task<bool> DeleteFolderAsync(
        string relativePath,
        string bucketName,
        CancellationToken cancellationToken = default)
    {
        throw new NotImplementedException();
    }

    public Task<string> GenerateFileLinkAsync(
        string fileUrl,
        string bucketName,
        int validityPeriod,
        LinkType linkType,
        CancellationToken cancellationToken = default)
    {
        throw new NotImplementedException(DefaultMessage);
    }

    public string GenerateCachePathFromUri(Uri url)
    {
        // Even this synchronous helper throws, although the real service computes it without S3.
        throw new NotImplementedException(DefaultMessage);
    }
}
