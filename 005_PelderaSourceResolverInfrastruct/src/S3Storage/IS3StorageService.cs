using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Peldera.Infra;

namespace Peldera.SourceResolver.Infrastructure.S3Storage
{
    /// <summary>
    /// The explicit numeric values are part of the contract and should not be renumbered.
    /// </summary>
    public enum LinkType
    {
        Download = 0,
        Upload = 1
    }

    public interface IS3StorageService
    {
        /// <summary>
        /// Retrieve the directories from a given folder
        /// </summary>
        Task<IReadOnlyCollection<string>> GetDirectoriesListAsync(string relativePath, string bucketName, int listObjectsMaxKeys, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieve Instance of <see cref="IRemoteFile"/> containing the bytes and metadata
        /// </summary>
        Task<Maybe<IRemoteFile>> GetFileAsync(string relativePath, string bucketName, CancellationToken cancellationToken = default);

        /// <summary>
        /// Check if a given S3 object response is successful (ie. It exist)
        /// </summary>
        /// <param name="relativePath">Object path</param>
        Task<bool> ExistAsync(string relativePath, string bucketName, CancellationToken cancellationToken = default);

        /// <summary>
        /// Get the requested file as a Stream.
        /// </summary>
        /// <param name="relativePath">Path of the requested file</param>
        /// <param name="bucketName">Name of the bucket holding the file</param>
        Task<Maybe<Stream>> GetFileStreamAsync(string relativePath, string bucketName, CancellationToken cancellationToken = default);

        /// <summary>
        /// Upload a file from a Stream using the S3 V3 Api.
        /// </summary>
        /// <param name="content">File stream</param>
        /// <param name="relativePath">Target path for the file to upload</param>
        /// <param name="bucketName">Name of the bucket in which to upload</param>
        /// <param name="overwrite">Indicates whether to overwrite existing file</param>
        /// <param name="isPublic">Indicates whether the file will be publicly accessible</param>
        Task UploadFileAsync(Stream content, string relativePath, string bucketName, bool overwrite = false, bool isPublic = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// Upload an object as text using the S3 V3 Api.
        /// </summary>
        /// <param name="data">Data to upload</param>
        /// <param name="relativePath">Target path for the file to upload</param>
        /// <param name="bucketName">Name of the bucket in which to upload</param>
        /// <param name="overwrite">Indicates whether to overwrite existing file</param>
        Task UploadObjectAsync(string data, string relativePath, string bucketName, bool overwrite = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// Upload an object as binary using the S3 V3 Api.
        /// </summary>
        /// <param name="data">Data to upload</param>
        /// <param name="relativePath">Target path for the file to upload</param>
        /// <param name="bucketName">Name of the bucket in which to upload</param>
        /// <param name="overwrite">Indicates whether to overwrite existing file</param>
        Task UploadObjectAsync(byte[] data, string relativePath, string bucketName, bool overwrite = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// The overwrite flag defaults to false.
        /// </summary>
        Task<bool> CopyFileAsync(string relativePath, string destRelativePath, string sourceBucketName, string destinationBucketName, bool overwrite = false, CancellationToken cancellationToken = default);

        Task<bool> DeleteFileAsync(string relativePath, string bucketName, CancellationToken cancellationToken = default);

        Task<bool> DeleteFolderAsync(string relativePath, string bucketName, CancellationToken cancellationToken = default);

        /// <param name="fileUrl">File url (starting from the file in the bucket)</param>
        /// <param name="bucketName">Bucket name</param>
        /// <param name="validityPeriod">Expiration duration (given seconds)</param>
        /// <param name="linkType">The link type used, for upload (<see cref="Amazon.S3.HttpVerb.PUT"/>) or download (<see cref="Amazon.S3.HttpVerb.GET"/>)</param>
        Task<string> GenerateFileLinkAsync(string fileUrl, string bucketName, int validityPeriod, LinkType linkType, CancellationToken cancellationToken = default);

        /// <summary>
        /// Will default to the stored cache path - <see cref="DefaultScanArguments.ProjectDownloadFromCacheBucketPath"/> - when Uri fails verification
        /// </summary>
        /// <param name="url">The url received as a parameter.</param>
        string GenerateCachePathFromUri(System.Uri url);
    }
}
