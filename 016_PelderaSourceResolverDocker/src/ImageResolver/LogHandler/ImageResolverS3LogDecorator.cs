/*
 * Uploads the image resolver CLI's logs to the configured S3 bucket under keys of the form
 * scanId/image-resolver/guid.log. Each top-level *.log file is read and uploaded as its own
 * object. When there are none, the CLI's process output string is uploaded instead. All reads and
 * uploads use the scan's cancellation token.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.Decorators;
using Peldera.SourceResolver.Docker.ImageResolver.LogHandler;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.S3Storage;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Docker.ImageResolver.LogHandler;

public sealed class ImageResolverS3LogDecorator : IImageResolverLogHandler
{
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;
    private readonly IScanArguments _scanArguments;
    private readonly IS3Configuration _s3Configuration;
    private readonly IS3StorageService _s3StorageService;
    private readonly CancellationToken _cancellationToken;

    public ImageResolverS3LogDecorator(IExtendedLogger logger, IFileSystem fileSystem, IScanArgumentsProvider scanArgumentsProvider, IS3Configuration s3Configuration,
        IS3StorageService s3StorageService, ICancellationTokenProvider cancellationTokenProvider)
    {
        _logger = logger;
        _fileSystem = fileSystem;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _s3Configuration = s3Configuration;
        _s3StorageService = s3StorageService;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    public async Task CollectLogFiles(string logsDirectory, string processOutput)
    {
        var bucket = _s3Configuration.BucketName;
        // Remote path for the process output; each log file from this run gets its own object
        // key.
        var filePath = GenerateRemotePath();

        // The sequence is lazy: Any() enumerates the directory once, and the Select below
        // enumerates it again.
        var logFiles = EnumerateLogFiles(logsDirectory);
        if (logFiles.Any())
        {
            // Blocks until all uploads finish or the scan is cancelled. Unwrap yields the
            // upload task itself, so it is waited on.
            Task.WaitAll(logFiles.Select(file => HandleLog(file, GenerateRemotePath(), bucket)).ToArray(), _cancellationToken);
        }
        else
        {
            // Used when the logs directory is missing or contains no *.log files; the whole
            // process output becomes one object at the path generated above.
            await UploadLog(processOutput, filePath, _s3Configuration.BucketName);
        }
    }

    private IEnumerable<string> EnumerateLogFiles(string logsDirectory)
    {
        return _fileSystem.Directory.Exists(logsDirectory) ? _fileSystem.Directory.EnumerateFiles(logsDirectory, "*.log", SearchOption.TopDirectoryOnly) : Array.Empty<string>();
    }

    private Task HandleLog(string logFile, string filePath, string bucket)
    {
        _logger.Info($"Uploading image resolver cli log file {logFile} as {filePath} to {bucket}");

        // The upload is chained to the read, and content.Result supplies the file text. If the
        // read faults, Result throws inside the continuation, and that failure surfaces through
        // the unwrapped task. If the token is cancelled before the read finishes, the continuation
        // is cancelled.
        return _fileSystem.ReadFileAsync(logFile, _logger, _cancellationToken).ContinueWith(content => UploadLog(content.Result, filePath, bucket), _cancellationToken).Unwrap();
    }

    private string GenerateRemotePath()
    {
        // For example, scan id "abc" on a host whose path separator is '/' gives
        // "abc/image-resolver/<new guid>.log".
        return _fileSystem.Path.Combine(_scanArguments.ScanId.ToString(), "image-resolver", $"{Guid.NewGuid()}.log");
    }

    private Task UploadLog(string content, string filePath, string bucket)
    {
        // Content is passed as a string, so each log is held fully in memory during upload.
        return _s3StorageService.UploadObjectAsync(content, filePath, bucket, false, _cancellationToken);
    }
}
