/*
 * Downloads a scan's project archive to a temporary file and unpacks it into a target folder.
 * DownloadAndExtractCode retries DownloadProjectArchive through a Polly policy with exponential
 * backoff. It then passes the returned path to ExtractProjectArchive and finally deletes the
 * archive, whether extraction succeeded or not. Each download attempt owns its temporary file and
 * removes it on failure, so only the successful attempt's file reaches the outer cleanup. All file
 * access goes through IFileSystem.
 */
using System;
using System.IO.Abstractions;
using System.IO.Compression;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Metrics.Extensions;
using Peldera.SourceResolver.Infrastructure.Extensions;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Polly;

namespace Peldera.SourceResolver.Infrastructure.CodeDownloader;

public sealed class ProjectCodeDownloader : IProjectCodeDownloader
{
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;
    private readonly int _maximumNumberOfAttempts;
    /// <summary>
    /// Read once from the provider in the constructor, so a token set on the provider after
    /// construction is not seen by this instance.
    /// </summary>
    private readonly CancellationToken _scanCancellationToken;

    public ProjectCodeDownloader(IExtendedLogger logger, ICancellationTokenProvider cancellationTokenProvider, IFileSystem fileSystem, int maximumNumberOfAttempts = 5)
    {
        _logger = logger;
        _fileSystem = fileSystem;
        _maximumNumberOfAttempts = maximumNumberOfAttempts;
        _scanCancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    public async Task DownloadAndExtractCode(IScanArguments scanArguments, string projectFolderPath)
    {
        var projectArchiveFilePath = string.Empty;

        try
        {
            // The default of 5 gives up to 6 executions: a first try plus 5 retries, waiting 2, 4,
            // 8, 16 and 32 seconds in turn. Both thrown exceptions and null or empty results
            // trigger a retry.
            projectArchiveFilePath = await Policy.HandleResult<string>(r => r.IsNullOrEmpty()).Or<Exception>()
                .WaitAndRetryAsync(_maximumNumberOfAttempts, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAsync(() => DownloadProjectArchive(scanArguments));

            ExtractProjectArchive(projectFolderPath, projectArchiveFilePath);
        }
        finally
        {
            try
            {
                // If every download attempt threw, the path is still empty and nothing is deleted
                // here; those attempts already removed their own files.
                if (!projectArchiveFilePath.IsNullOrWhitespace() && _fileSystem.File.Exists(projectArchiveFilePath))
                {
                    _fileSystem.File.Delete(projectArchiveFilePath);
                }
            }
            catch (Exception e)
            {
                _logger.Warning($"Failed to delete the temporary project archive file from {projectArchiveFilePath}", e);
            }
        }
    }

    /// <summary>
    /// Each attempt creates a new temporary file, and a failed attempt deletes its own file before
    /// rethrowing.
    /// </summary>
    private async Task<string> DownloadProjectArchive(IScanArguments scanArguments)
    {
        string tempFile = null;
        try
        {
            // Assigned before the download so that the catch block can remove the file when the
            // request fails.
            tempFile = _fileSystem.Path.GetTempFileName();
            using var client = new HttpClient();
            // Measured from the request timestamp at each attempt, so later retries report a
            // larger time-to-start.
            var elapsed = ExtractElapsedTime(scanArguments.RequestTimestampUtc);
            _logger.Info($"Starting dependency resolution after {elapsed:g}", new { elapsedInSeconds = elapsed.TotalSeconds, projectDownloadUrl = scanArguments.ProjectDownloadUrl.ToString() });
            _logger.BuildMetric("ScanTimeToStart").WithMillisecondsValue(elapsed.TotalMilliseconds).Send();

            await client.DownloadFileTaskAsync(_fileSystem, scanArguments.ProjectDownloadUrl, tempFile, _scanCancellationToken);
            return tempFile;
        }
        catch (Exception e)
        {
            _logger.Warning($"Failed to download the project from the supplied URL: {scanArguments.ProjectDownloadUrl}", e);
            TryDeleteTempFile(tempFile);
            // Rethrown so that the retry policy sees the failure and schedules the next attempt.
            throw;
        }
    }

    private void TryDeleteTempFile(string tempFile)
    {
        try
        {
            if (!tempFile.IsNullOrWhitespace() && _fileSystem.File.Exists(tempFile))
            {
                _fileSystem.File.Delete(tempFile);
            }
        }
        catch (Exception e)
        {
            _logger.Warning($"Failed to delete the temporary project archive file from {tempFile}", e);
        }
    }

    private void ExtractProjectArchive(string projectFolderPath, string projectArchiveFilePath)
    {
        Ensure.NotNullOrWhitespace(nameof(projectFolderPath), projectFolderPath);

        try
        {
            // Creates the target folder when it is missing, so extraction has a destination.
            if (!_fileSystem.Directory.Exists(projectFolderPath))
            {
                _fileSystem.Directory.CreateDirectory(projectFolderPath);
            }

            // The true flag replaces files that already exist in the target folder with the
            // archive's entries.
            ZipFile.ExtractToDirectory(projectArchiveFilePath, projectFolderPath, true);
        }
        catch (Exception e)
        {
            _logger.Warning($"Failed to extract the downloaded project archive file ({projectArchiveFilePath}) to the specified path: {projectFolderPath}", e);
            throw;
        }
    }

    private TimeSpan ExtractElapsedTime(DateTime requestTimestampUtc)
    {
        try
        {
            // An unset timestamp gives zero. Duration() keeps the result non-negative, so a
            // timestamp 3 seconds ahead of the clock yields 3 seconds, not -3.
            return requestTimestampUtc != default ? (DateTime.UtcNow - requestTimestampUtc).Duration() : TimeSpan.Zero;
        }
        catch (Exception e)
        {
            _logger.Warning("Failed to extract elapsed time", e);
            return TimeSpan.Zero;
        }
    }
}
