/*
 * Reads a lock file and feeds its text through the parser and then the converter. The parser is
 * stateful: ProcessFile must run before FillDependencies, which reads what the parser stored.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser;
using System.IO.Abstractions;

namespace Peldera.SourceResolver.RubyGems.LockFileProcessor;

public sealed class RubyGemsLockFileProcessor(
    IFileSystem fileSystem,
    IRubyGemsLockFileParser parser,
    IRubyGemsLockFileConverter converter,
    IExtendedLogger logger,
    ICancellationTokenProvider cancellationTokenProvider) : IRubyGemsLockFileProcessor
{
    private readonly IFileSystem _fileSystem = fileSystem;
    private readonly IRubyGemsLockFileParser _parser = parser;
    private readonly IRubyGemsLockFileConverter _converter = converter;
    private readonly IExtendedLogger _logger = logger;
    /// <summary>
    /// The scan cancellation token is fetched once, at construction, and reused for every read.
    /// </summary>
    private CancellationToken _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();

    public void ProcessLockFile(IDependencyResolutionService resolutionService, string lockFilePath, bool isDevelopment)
    {
        // Blocks on the asynchronous read. A failure surfaces from .Result wrapped in an
        // AggregateException and reaches the caller's catch.
        var content = this._fileSystem.ReadFileAsync(lockFilePath, this._logger, this._cancellationToken).Result;

        this._logger.Debug($"Processing lock file '{lockFilePath}'");

        this._parser.ProcessFile(content, lockFilePath);
        // Gets the same parser instance that just processed the content.
        this._converter.FillDependencies(this._parser, resolutionService, isDevelopment);
    }
}
