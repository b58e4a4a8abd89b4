/*
 * Implements the storage client against one MinIO bucket named in configuration. The constructor
 * builds the SDK client from the host and port of LocalServerUrl plus the configured keys and
 * region. Every call uses that bucket and the constructor's cancellation token, except the
 * download-to-file overload, which takes its own. Read paths first go through
 * _presignedUrlGenerator.ExtractRelativePathFromLink. SDK failures are printed to the console and
 * then become None, false or a StorageException, depending on the method, and MinioFile carries a
 * fully buffered download to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Peldera.Infra.Exceptions;
using Minio;
using Minio.DataModel.Args;
using Minio.Exceptions;

namespace Peldera.Infra
{
    public class MinioClient : IStorageServiceClient
    {
        private readonly CancellationToken _cancellationToken;
        private readonly IMinioStorageConfiguration _minioStorageConfiguration;
        private readonly IPresignedUrlGenerator _presignedUrlGenerator;
        private readonly IMinioClient _minioClient;

        public MinioClient(IMinioStorageConfiguration minioStorageConfiguration, IPresignedUrlGenerator presignedUrlGenerator, CancellationToken cancellationToken = default)
        {
            Ensure.NotNull(nameof(minioStorageConfiguration), minioStorageConfiguration);
            _minioStorageConfiguration = minioStorageConfiguration;
            _presignedUrlGenerator = presignedUrlGenerator;

            _cancellationToken = cancellationToken;
            var minioServerUrl = new Uri(minioStorageConfiguration.LocalServerUrl);
            var endpoint = $"{minioServerUrl.Host}:{minioServerUrl.Port}";
            _minioClient = new Minio.MinioClient().WithEndpoint(endpoint).WithCredentials(minioStorageConfiguration.LocalAccessKey, minioStorageConfiguration.LocalSecretKey).WithRegion(minioStorageConfiguration.LocalRegion).Build();
        }

        public async Task UploadFileAsync(Stream content, string relativePath, bool overwrite = false)
        {
            try
            {
                // The object size comes from content.Length, so the stream must report its length;
                // a MinioException is logged and rethrown wrapped in StorageException.
                await _minioClient.PutObjectAsync(new PutObjectArgs().WithBucket(_minioStorageConfiguration.BucketName).WithObject(relativePath).WithStreamData(content).WithObjectSize(content.Length), cancellationToken: _cancellationToken);
            }
            catch (MinioException e)
            {
                Console.WriteLine("Failed to upload the object. Error: " + e.Message);
                throw new StorageException("Failed to upload the object", e);
            }
        }

        public async Task<Maybe<IRemoteFile>> GetUploadedFileAsync(string uploadUrl)
        {
            // An upload URL is resolved exactly like a file path, through GetFileAsync.
            return await GetFileAsync(uploadUrl);
        }

        public async Task<Maybe<IRemoteFile>> GetFileAsync(string relativePath)
        {
            var link = _presignedUrlGenerator.ExtractRelativePathFromLink(relativePath);
            try
            {
                // Statting first makes a missing object fail before any download starts, and the
                // catch below turns that into None.
                await _minioClient.StatObjectAsync(new StatObjectArgs().WithBucket(_minioStorageConfiguration.BucketName).WithObject(link), cancellationToken: _cancellationToken);
                var responseStream = new MemoryStream();
                // The whole object is copied into memory inside the callback, which also disposes
                // the SDK's stream.
                await _minioClient.GetObjectAsync(new GetObjectArgs().WithBucket(_minioStorageConfiguration.BucketName).WithObject(link).WithCallbackStream(stream =>
                {
                    stream.CopyTo(responseStream);
                    stream.Dispose();
                }), cancellationToken: _cancellationToken);

                // Rewound so the caller reads from the first byte; MinioFile then owns the
                // MemoryStream, and the caller should dispose it.
                responseStream.Seek(0, SeekOrigin.Begin);
                return Maybe<IRemoteFile>.Set(new MinioFile(responseStream, link));
            }
            catch (MinioException e)
            {
                Console.WriteLine("Failed to get the object. Error: " + e.Message);
                return Maybe<IRemoteFile>.None;
            }
        }

        public async Task<bool> GetFileAsync(string externalRelativePath, string filePathToSaveObjectTo, CancellationToken cancellationToken = default)
        {
            var link = _presignedUrlGenerator.ExtractRelativePathFromLink(externalRelativePath);
            try
            {
                // FileMode.Create makes or truncates the target; this overload uses its
                // cancellationToken argument, not the one given to the constructor.
                await using var fileStream = new FileStream(filePathToSaveObjectTo, FileMode.Create, FileAccess.ReadWrite, FileShare.Read, bufferSize: 8192);
                await _minioClient.GetObjectAsync(new GetObjectArgs().WithBucket(_minioStorageConfiguration.BucketName).WithObject(link).WithCallbackStream(
                                                  stream =>
                                                    {
                                                        stream.CopyTo(fileStream);
                                                        stream.Dispose();
                                                    }), 
                                                  cancellationToken: cancellationToken);
                // Closing here flushes the file before true is returned; the await using still
                // disposes it afterwards.
                fileStream.Close();
                return true;
            }
            catch(MinioException e)
            {
                Console.WriteLine("Failed to get the object. Error: " + e.Message);
                return false;
            }
        }

        public async Task<bool> IsExistsAsync(string relativePath)
        {
            try
            {
                // Existence is judged by a successful stat of the key; InvalidBucketNameException
                // is caught ahead of MinioException, as C# requires, and every MinioException
                // reports the object as absent.
                await _minioClient.StatObjectAsync(new StatObjectArgs().WithBucket(_minioStorageConfiguration.BucketName).WithObject(relativePath), cancellationToken: _cancellationToken);
                return true;
            }
            catch (InvalidBucketNameException)
            {
                Console.WriteLine("Object doesn't exist. Invalid bucket name.");
                return false;
            }
            catch (MinioException e)
            {
                Console.WriteLine("Failed to check if the object exists. Error: " + e.Message);
                return false;
            }
        }

        public Task<Maybe<System.IO.Stream>> GetFileStreamAsync(string relativePath)
        {
            throw new NotImplementedException();
        }

        public Task PutBufferAsObjectAsync(string data, string relativePath, bool overwrite = false)
        {
            throw new NotImplementedException();
        }

        public Task PutBufferAsObjectAsync(byte[] data, string relativePath, bool overwrite = false)
        {
            throw new NotImplementedException();
        }

        public async Task<IReadOnlyCollection<string>> GetRecursiveDirectoryListAsync(string relativePath)
        {
            try
            {
                // Lists every key under the prefix recursively, drops directory entries and
                // returns the keys whole, so prefix "a/" yields "a/x.txt" and "a/b/y.txt".
                var objectList = await _minioClient.ListObjectsEnumAsync(new ListObjectsArgs().WithBucket(_minioStorageConfiguration.BucketName).WithPrefix(relativePath).WithRecursive(true), _cancellationToken).ToListAsync(_cancellationToken);
                return objectList.Where(o => !o.IsDir).Select(o => o.Key).ToList();
            }
            catch (Exception e)
            {
                // Any exception here, not only a MinioException, is logged and rethrown as
                // StorageException.
                Console.WriteLine("Failed to get list of objects. Error: " + e.Message);
                throw new StorageException("Failed to get list of objects", e);
            }
        }

        public Task<bool> CopyFileAsync(string relativePath, string destRelativePath, bool overwrite = false)
        {
            throw new NotImplementedException();
        }

        public async Task<bool> DeleteFileAsync(string relativePath)
        {
            try
            {
                // Returns false instead of throwing on any error, and an invalid bucket name gets
                // its own message.
                await _minioClient.RemoveObjectAsync(new RemoveObjectArgs().WithBucket(_minioStorageConfiguration.BucketName).WithObject(relativePath), _cancellationToken);
                return true;
            }
            catch (InvalidBucketNameException)
            {
                Console.WriteLine("Failed to delete the object. Invalid bucket name.");
                return false;
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to delete the object. Error: " + e.Message);
                return false;
            }
        }

        public async Task<bool> BucketVerification()
        {
            try
            {
                // Creates the bucket in LocalRegion only when it is absent; true means it existed
                // or was created, and false means a MinioException occurred.
                if (!await _minioClient.BucketExistsAsync(new BucketExistsArgs().WithBucket(_minioStorageConfiguration.BucketName), _cancellationToken))
                {
                    await _minioClient.MakeBucketAsync(new MakeBucketArgs().WithBucket(_minioStorageConfiguration.BucketName).WithLocation(_minioStorageConfiguration.LocalRegion),
                                                       _cancellationToken);
                    Console.WriteLine("Successfully created bucket: " + _minioStorageConfiguration.BucketName);
                }
                return true;
            }
            catch (MinioException e)
            {
                Console.WriteLine("Bucket doesn't exist: " + _minioStorageConfiguration.BucketName + ". Error: " + e.Message);
                return false;
            }
        }
    }

    /// <summary>
    /// Pairs a downloaded object's in-memory content with its key; Stream hands out the same
    /// MemoryStream each time, so all reads share one position, and Dispose releases it.
    /// </summary>
    public sealed class MinioFile : IRemoteFile, IDisposable
    {
        private readonly MemoryStream _minioResponse;

        public MinioFile(MemoryStream minioResponse, string fileUrl)
        {
            _minioResponse = minioResponse;
            // In GetFileAsync this is the key already extracted by ExtractRelativePathFromLink.
            RelativeFilePath = fileUrl;
        }

        public Stream Stream
        {
            get { return _minioResponse; }
        }

        public string RelativeFilePath { get; }

        public void Dispose()
        {
            _minioResponse?.Dispose();
        }
    }
}
