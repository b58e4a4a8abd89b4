/*
 * Wraps one S3 client for listing, reading, existence checks, uploads, copies, deletes, presigned
 * links and cache paths. The factory creates the client once in the constructor, and all calls
 * share it. Its service URL also decides whether presigned links use HTTPS. Uploads and copies
 * first call ExistAsync, then either stop or call DeleteFileAsync before writing, depending on the
 * overwrite flag. Most failures surface as S3StorageServiceException, while a missing object gives
 * an empty Maybe or false. Both delete methods log errors and return false instead of throwing.
 */
using System.Net;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Amazon.S3.Util;
using static Peldera.Collectors.Extensions.UriExtensions;
using Peldera.FileHashing.Extensions;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.S3Storage.Exceptions;

namespace Peldera.SourceResolver.Infrastructure.S3Storage;

public sealed class S3StorageService : IS3StorageService
{
    private readonly IAmazonS3 _amazonS3Client;
    private readonly IExtendedLogger _logger;
    private readonly bool _useHttps;

    public S3StorageService(IClientFactory<IAmazonS3> clientFactory, IExtendedLogger logger)
    {
        _logger = logger;
        _amazonS3Client = clientFactory.CreateClient();
        _useHttps = _amazonS3Client?.Config?.ServiceURL?.StartsWith("https") ?? true;
    }

    /// <summary>
    /// Collects every key under the prefix, files included, following continuation tokens until the
    /// listing is no longer truncated. listObjectsMaxKeys only sets the page size.
    /// </summary>
    public async Task<IReadOnlyCollection<string>> GetDirectoriesListAsync(
        string relativePath,
        string bucketName,
        int listObjectsMaxKeys,
        CancellationToken cancellationToken = default)
    {
        var bucketFiles = new List<string>();

        try
        {
            var request = new ListObjectsV2Request
            {
                BucketName = bucketName,
                Prefix = relativePath,
                MaxKeys = listObjectsMaxKeys
            };

            ListObjectsV2Response response;

            do
            {
                response = await _amazonS3Client.ListObjectsV2Async(request, cancellationToken);
                response.S3Objects.ForEach(o => bucketFiles.Add(o.Key));

                // Passing the token back makes the next request resume after the last key
                // returned.
                request.ContinuationToken = response.NextContinuationToken;
            } while (response.IsTruncated);
        }
        catch (AmazonS3Exception ex)
        {
            throw new S3StorageServiceException(
                S3StorageServiceError.AmazonS3Error,
                "An error occurred while performing the GetDirectoriesListAsync.",
                ex);
        }
        catch (Exception ex)
        {
            throw new S3StorageServiceException(
                S3StorageServiceError.Unspecified,
                "An error occurred while performing the GetDirectoriesListAsync.",
                ex);
        }

        // Drops the key that equals the prefix plus a slash, so for prefix "src" the key "src/" is
        // not returned. Only an exact match is removed.
        bucketFiles.Remove($"{relativePath}/");
        return bucketFiles;
    }

    /// <summary>
    /// Returns the object wrapped as an S3StorageFile, which the caller must dispose to release the
    /// response stream. A 404 gives None instead of an error.
    /// </summary>
    public async Task<Maybe<IRemoteFile>> GetFileAsync(
        string relativePath,
        string bucketName,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Because this check sits inside the try, a blank path surfaces as an
            // S3StorageServiceException with code Unspecified.
            Ensure.NotNullOrWhitespace(nameof(relativePath), relativePath);
            _logger.Debug($"Trying to get file, path: {relativePath}");

            var request = new GetObjectRequest { BucketName = bucketName, Key = relativePath };
            var response = await _amazonS3Client.GetObjectAsync(request, cancellationToken);

            return Maybe<IRemoteFile>.Set(new S3StorageFile(response));
        }
        catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            return Maybe<IRemoteFile>.None;
        }
        catch (AmazonS3Exception ex)
        {
            throw new S3StorageServiceException(
                S3StorageServiceError.GetObjectError,
                "An error occurred while performing the GetFileAsync.",
                ex);
        }
        catch (Exception ex)
        {
            throw new S3StorageServiceException(
                S3StorageServiceError.Unspecified,
                "An error occurred while performing the GetFileAsync.",
                ex);
        }
    }

    public async Task<bool> ExistAsync(
        string relativePath,
        string bucketName,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Asks only for metadata, so no object content is downloaded.
            var request = new GetObjectMetadataRequest { BucketName = bucketName, Key = relativePath };
            await _amazonS3Client.GetObjectMetadataAsync(request, cancellationToken);

            return true;
        }
        catch (HttpRequestException ex)
        {
            _logger.Debug($"An error occurred while getting the [{nameof(relativePath)}={relativePath}]", ex);
            return false;
        }
        catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            return false;
        }
        catch (Exception ex)
        {
            throw new S3StorageServiceException(
                S3StorageServiceError.AmazonS3Error,
                "An error occurred while performing the ExistAsync.",
                ex);
        }
    }

    /// <summary>
    /// Copies the whole object into a new in-memory stream, so the S3 response can be disposed
    /// before returning. This means the full object is held in memory.
    /// </summary>
    public async Task<Maybe<Stream>> GetFileStreamAsync(
        string relativePath,
        string bucketName,
        CancellationToken cancellationToken = default)
    {
        Ensure.NotNullOrWhitespace(nameof(relativePath), relativePath);

        var downloadFile = await GetFileAsync(relativePath, bucketName, cancellationToken);

        if (!downloadFile.HasValue)
        {
            return Maybe<Stream>.None;
        }

        // The using disposes the S3 file, and with it the network stream, once the copy has
        // finished.
        using var s3File = downloadFile.Value;
        return Maybe<Stream>.Set(await s3File.Stream.CopyToNewMemoryStreamAsync(false));
    }

    public async Task UploadFileAsync(Stream content,
        string relativePath,
        string bucketName,
        bool overwrite = false,
        bool isPublic = false,
        CancellationToken cancellationToken = default)
    {
        var request = new TransferUtilityUploadRequest
        {
            BucketName = bucketName,
            Key = relativePath,
            InputStream = content,
            CannedACL = isPublic ? S3CannedACL.PublicRead : S3CannedACL.Private
        };

        await UploadAsync(request, bucketName, overwrite, cancellationToken);
    }

    public async Task UploadObjectAsync(string data,
        string relativePath,
        string bucketName,
        bool overwrite = false,
        CancellationToken cancellationToken = default)
    {
        // The string is encoded as UTF-8 before upload.
        await UploadObjectAsync(System.Text.Encoding.UTF8.GetBytes(data), relativePath, bucketName, overwrite,
            cancellationToken);
    }

    public async Task UploadObjectAsync(byte[] data,
        string relativePath,
        string bucketName,
        bool overwrite = false,
        CancellationToken cancellationToken = default)
    {
        Ensure.NotNull(nameof(data), data);
        Ensure.NotNullOrWhitespace(nameof(relativePath), relativePath);

        using var memoryStream = new MemoryStream(data);
        // Byte uploads are always private, because isPublic is passed as false.
        await UploadFileAsync(memoryStream, relativePath, bucketName, overwrite, false, cancellationToken);
    }

    /// <summary>
    /// When the key exists and overwrite is false, the call returns without uploading and without
    /// an error. With overwrite set, the old object is deleted first. A failed delete only returns
    /// false, so the upload still goes ahead.
    /// </summary>
    private async Task UploadAsync(TransferUtilityUploadRequest request,
        string bucketName,
        bool overwrite = false,
        CancellationToken cancellationToken = default)
    {
        try
        {
            if (await ExistAsync(request.Key, bucketName, cancellationToken))
            {
                if (!overwrite)
                {
                    return;
                }

                await DeleteFileAsync(request.Key, bucketName, cancellationToken);
            }

            // TransferUtility chooses between a single upload and a multipart upload based on the
            // content size.
            var transferUtility = new TransferUtility(_amazonS3Client);

            await transferUtility.UploadAsync(request, cancellationToken);
        }
        catch (Exception ex)
        {
            // All failures, including those from ExistAsync, are rewrapped with UploadObjectError,
            // so the inner exception can itself be an S3StorageServiceException.
            throw new S3StorageServiceException(
                S3StorageServiceError.UploadObjectError,
                "An error occurred while performing the UploadAsync.",
                ex);
        }
    }

    /// <summary>
    /// Returns false when the source is missing, or when the destination exists and overwrite is
    /// false. Otherwise it copies on the server side and returns true only on HTTP 200.
    /// </summary>
    public async Task<bool> CopyFileAsync(
        string relativePath,
        string destRelativePath,
        string sourceBucketName,
        string destinationBucketName,
        bool overwrite = false,
        CancellationToken cancellationToken = default)
    {
        try
        {
            if (!await ExistAsync(relativePath, sourceBucketName, cancellationToken))
            {
                return false;
            }

            if (await ExistAsync(destRelativePath, destinationBucketName, cancellationToken))
            {
                if (!overwrite)
                {
                    return false;
                }

                await DeleteFileAsync(destRelativePath, destinationBucketName, cancellationToken);
            }

            var s3CopyRequest = new CopyObjectRequest
            {
                SourceBucket = sourceBucketName,
                SourceKey = relativePath,
                DestinationBucket = destinationBucketName,
                DestinationKey = destRelativePath
            };

            var result = await _amazonS3Client.CopyObjectAsync(s3CopyRequest, cancellationToken);

            return result.HttpStatusCode == HttpStatusCode.OK;
        }
        catch (Exception ex)
        {
            // Errors are wrapped with the Unspecified code, whatever their source.
            throw new S3StorageServiceException(
                S3StorageServiceError.Unspecified,
                "An error occurred while performing the CopyFileAsync.",
                ex);
        }
    }

    /// <summary>
    /// S3 answers a successful delete with 204 No Content, so any other status, or an exception,
    /// gives false. Errors are logged as warnings instead of being thrown.
    /// </summary>
    public async Task<bool> DeleteFileAsync(
        string relativePath,
        string bucketName,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var request = new DeleteObjectRequest { BucketName = bucketName, Key = relativePath };
            var result = await _amazonS3Client.DeleteObjectAsync(request, cancellationToken);
            return result.HttpStatusCode == HttpStatusCode.NoContent;
        }
        catch (Exception ex)
        {
            _logger.Warning($"An error occured while performing the {nameof(DeleteFileAsync)}.", ex,
                new { relativePath, bucketName });

            return false;
        }
    }

    /// <summary>
    /// Deletes every object under the folder prefix one page at a time, sending all deletes of a
    /// page together. It returns true once the listing ends, without checking the status of each
    /// delete.
    /// </summary>
    public async Task<bool> DeleteFolderAsync(
        string relativePath,
        string bucketName,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Adds a slash so that folder "logs" does not also match "logs2/...". A null or empty
            // path is left as it is.
            var prefix = string.IsNullOrEmpty(relativePath) || relativePath.EndsWith('/')
                ? relativePath
                : $"{relativePath}/";
            var request = new ListObjectsV2Request { BucketName = bucketName, Prefix = prefix };

            ListObjectsV2Response response;

            do
            {
                response = await _amazonS3Client.ListObjectsV2Async(request, cancellationToken);

                // If any delete throws, WhenAll rethrows it and the method logs an error and
                // returns false. Other deletes in that page may already have completed by then.
                await Task.WhenAll(response
                    .S3Objects
                    .Select(obj => _amazonS3Client.DeleteObjectAsync(
                        new DeleteObjectRequest { BucketName = bucketName, Key = obj.Key }, cancellationToken)));

                request.ContinuationToken = response.NextContinuationToken;
            } while (response.IsTruncated);

            return true;
        }
        catch (Exception ex)
        {
            _logger.Error($"An error occured while performing the {nameof(DeleteFolderAsync)}.", ex,
                new { relativePath, bucketName });

            return false;
        }
    }

    /// <summary>
    /// The presigned URL is built by the client without a request to S3, and the result is wrapped
    /// in a completed task. validityPeriod is in minutes, so 15 gives a link that expires 15
    /// minutes after the current UTC time. Upload links use PUT; all other link types use GET.
    /// </summary>
    public Task<string> GenerateFileLinkAsync(
        string fileUrl,
        string bucketName,
        int validityPeriod,
        LinkType linkType,
        CancellationToken cancellationToken = default)
    {
        try
        {
            Ensure.NotNullOrEmpty(nameof(fileUrl), fileUrl);
            var requestLink = ExtractRelativePathFromLink(fileUrl);
            var linkValidityPeriod = TimeSpan.FromMinutes(validityPeriod);

            var request = new GetPreSignedUrlRequest
            {
                Key = requestLink,
                BucketName = bucketName,
                Protocol = _useHttps ? Protocol.HTTPS : Protocol.HTTP,
                Verb = linkType == LinkType.Upload ? HttpVerb.PUT : HttpVerb.GET,
                Expires = DateTime.UtcNow.Add(linkValidityPeriod)
            };

            return Task.FromResult(_amazonS3Client.GetPreSignedURL(request));
        }
        catch (Exception ex)
        {
            throw new S3StorageServiceException(
                S3StorageServiceError.GenerateLinkError,
                "An error occurred while performing the GenerateFileLinkAsync.",
                ex);
        }
    }

    /// <summary>
    /// Builds a storage path from host plus absolute path, then adds at most one suffix. With a
    /// query, it adds the GetQuerySha1 value joined with '/'. Otherwise, with a fragment, it adds
    /// the fragment, which Uri returns with its leading '#'. Otherwise, for a path ending in '/',
    /// it adds the CalculateSha1 value of that path.
    /// </summary>
    public string GenerateCachePathFromUri(Uri url)
    {
        Ensure.NotNull(nameof(url), url);
        const char slash = '/';
        var cachePath = url.Host + url.AbsolutePath;

        if (!url.Query.IsNullOrWhitespace())
        {
            cachePath = cachePath.JoinWithSeparator(url.GetQuerySha1(), slash);
        }
        else if (!url.Fragment.IsNullOrWhitespace())
        {
            cachePath = cachePath.JoinWithSeparator(url.Fragment, slash);
        }
        else if (cachePath.EndsWith(slash))
        {
            // Appended without a separator, because the path already ends in a slash; "h/dir/"
            // becomes "h/dir/" followed by the hash of "h/dir/".
            cachePath += cachePath.CalculateSha1();
        }

        return cachePath;
    }

    /// <summary>
    /// Anything not starting with "http" is treated as a bare key. For http and https URLs only the
    /// unescaped path is kept, and its leading slash is kept too.
    /// </summary>
    private static string ExtractRelativePathFromLink(string fileUrl)
    {
        if (!fileUrl.StartsWith(Uri.UriSchemeHttp))
        {
            return fileUrl;
        }

        var uri = new Uri(fileUrl);
        return uri.GetComponents(UriComponents.Path, UriFormat.Unescaped);
    }
}
