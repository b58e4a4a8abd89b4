/*
 * Copies manifest files from a scan's working directory into object storage, but only when the S3
 * configuration enables it. Store takes the caller's relative paths and can add every file under
 * the directory that matches extra patterns. It then reads each file and uploads it under a key
 * built from the scan id. The cancellation token is fetched once in the constructor and reused for
 * every read and upload.
 */
using Peldera.Logging.Abstractions.Interfaces;
using CommandExecution = Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.S3Storage;
using Peldera.SourceResolver.Infrastructure.S3Storage.Exceptions;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using System.IO.Abstractions;

namespace Peldera.SourceResolver.PackageManagersDomain.StoreManifestFiles
{
    public sealed class StoreManifestFiles : IStoreManifestFiles
    {
        private readonly IS3StorageService _s3StorageService;
        private readonly CommandExecution.Decorators.IS3Configuration _s3Configuration;
        private readonly IExtendedLogger _logger;
        private readonly IFileSystem _fileSystem;
        private readonly CancellationToken _cancellationToken;

        public StoreManifestFiles(
            IExtendedLogger logger,
            IFileSystem fileSystem,
            CommandExecution.Decorators.IS3Configuration s3Configuration,
            IS3StorageService s3StorageService,
            ICancellationTokenProvider cancellationTokenProvider
        )
        {
            _s3StorageService = s3StorageService;
            _s3Configuration = s3Configuration;
            _fileSystem = fileSystem;
            _logger = logger;
            _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
        }

        public async Task Store(string workingDirectory, string scanId, IEnumerable<string> manifestFilesRelativePaths, ScanFilePattern additionalSupportedFilePatterns = null)
        {
            // When StoreManifestFiles is off, the method returns without touching the file system
            // or storage.
            if (_s3Configuration.StoreManifestFiles)
            {
                if (additionalSupportedFilePatterns != null)
                {
                    // This query is deferred. EnumerateFiles walks the whole tree recursively, and
                    // each matching absolute path is turned into a path relative to
                    // workingDirectory, the same form as the caller's entries.
                    var additionalDependencyFilesPaths =
                        // Read all files from the working directory
                        _fileSystem.Directory.EnumerateFiles(workingDirectory, "*.*", System.IO.SearchOption.AllDirectories)
                        // Filter the files by among those who match the patterns
                        .Where(additionalSupportedFilePatterns.IsMatchingAnyPattern)
                        // Convert absolute paths to relative to the working directory
                        .Select(path => _fileSystem.Path.GetRelativePath(workingDirectory, path));

                    // Add the found manifest files to the manifest files to be uploaded.
                    manifestFilesRelativePaths = manifestFilesRelativePaths.Concat(additionalDependencyFilesPaths);
                }

                // Any() runs the concatenated sequence only up to its first item, and the foreach
                // below enumerates it again from the start, so the directory scan runs a second
                // time. Concat keeps duplicates, so a path string present both in the input and
                // among the matches is uploaded twice.
                if (manifestFilesRelativePaths.Any())
                {
                    var baseScanPath = _fileSystem.Path.Combine(scanId, "manifest-files");
                    _logger.Debug($@"Uploading manifest files to: {baseScanPath}");

                    foreach (var manifestFileRelativePath in manifestFilesRelativePaths)
                    {
                        // Keys are joined with the platform separator: scan "s1" and file
                        // "src/package.json" give "s1/manifest-files/src/package.json" on Linux.
                        var objectKey = _fileSystem.Path.Combine(baseScanPath, manifestFileRelativePath);

                        var manifestFilePath =
                            _fileSystem.Path.Combine(workingDirectory, manifestFileRelativePath);

                        var manifestFileContent = await _fileSystem.ReadFileAsync(manifestFilePath, _logger, _cancellationToken);

                        try
                        {
                            await _s3StorageService.UploadObjectAsync(manifestFileContent, objectKey,
                                _s3Configuration.BucketName,
                                false, _cancellationToken);
                        }
                        catch (S3StorageServiceException e)
                        {
                            // Only storage-service exceptions are caught and logged, so one failed
                            // upload does not stop the rest. An exception from reading the file,
                            // or any exception of another type, leaves the loop and propagates.
                            _logger.Warning($@"Failed to upload manifest file: {manifestFileRelativePath}", e);
                        }
                    }
                }
            }
        }
    }
}
