/*
 * Default log handler: it lists the *.log files directly inside the CLI's logs directory and
 * writes one info line per file. The process output argument is not used, and the returned task is
 * already complete.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Docker.ImageResolver.LogHandler;
using System.IO.Abstractions;

namespace Peldera.SourceResolver.Docker.ImageResolver.LogHandler;

public sealed class ImageResolverLogHandler : IImageResolverLogHandler
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    public ImageResolverLogHandler(IFileSystem fileSystem, IExtendedLogger logger)
    {
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public Task CollectLogFiles(string logsDirectory, string processOutput)
    {
        foreach (var file in EnumerateLogFiles(logsDirectory))
        {
            HandleLog(file);
        }

        return Task.CompletedTask;
    }

    private IEnumerable<string> EnumerateLogFiles(string logsDirectory)
    {
        // Subdirectories are not searched, and a missing directory yields an empty list instead of
        // an exception.
        return _fileSystem.Directory.Exists(logsDirectory) ? _fileSystem.Directory.EnumerateFiles(logsDirectory, "*.log", SearchOption.TopDirectoryOnly) : Array.Empty<string>();
    }

    private void HandleLog(string logFile)
    {
        _logger.Info($"Handling image resolver cli log file {logFile}");
    }
}
