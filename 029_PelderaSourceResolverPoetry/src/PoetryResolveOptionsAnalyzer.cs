/*
 * Turns the scan's file list into per-manifest Poetry resolve options, stores the candidate list,
 * and times the whole pass under the Poetry package-manager tag. Candidates are pyproject.toml and
 * poetry.lock entries, matched by file name without regard to case. An entry is kept if its path
 * ends in poetry.lock or the file has a [tool.poetry] line. Each kept entry gets its sibling
 * lock-file path, plus a flag set when the entry is the lock file itself. The options map is keyed
 * by the relative path the scan passed in.
 */
using System.IO.Abstractions;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreManifestFiles;

namespace Peldera.SourceResolver.Poetry;

public sealed class PoetryResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IScanArguments _scanArguments;
    private readonly IStoreManifestFiles _storeManifestFiles;
    private readonly CancellationToken _cancellationToken;

    public PoetryResolveOptionsAnalyzer(IFileSystem fileSystem,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider,
        IStoreManifestFiles storeManifestFiles,
        ICancellationTokenProvider cancellationTokenProvider)
    {
        _fileSystem = fileSystem;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _storeManifestFiles = storeManifestFiles;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var tags = new Dictionary<string, string>
        {
            { "PackageManager", ResolvingModuleType.Poetry.ToString() }
        };

        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(
            () => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory),
            "ResolveOptionsAnalyzerPM",
            tags);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var dependencyResolutionConfiguration = new DependencyResolutionConfiguration();
        // This is a lazy query, enumerated by the loop and again by Store. The filter therefore
        // runs twice, and Store gets every candidate, including ones skipped or failed below.
        var manifestFilesRelativePaths = GetManifests(relativeFilePaths);
        foreach (var manifestFileRelativePath in manifestFilesRelativePaths)
        {
            try
            {
                var manifestFilePath = _fileSystem.Path.Combine(baseDirectory, manifestFileRelativePath);
                var shouldNotIncludeManifest = await IsNotPoetry(manifestFilePath);
                if (shouldNotIncludeManifest && !(manifestFilePath.EndsWith("poetry.lock")))
                {
                    continue;
                }

                var lockFilePath = GetLockFilePath(manifestFilePath);
                // Example with base /src: app/pyproject.toml beside /src/app/poetry.lock gives
                // that lock path and false. The entry app/poetry.lock gives the same lock path,
                // equal to its own, so true. A pyproject.toml with no lock gives null and false.
                var shouldNotUseLockFile = manifestFilePath == lockFilePath;

                var resolveOption = new PoetryResolveOptions(manifestFilePath, lockFilePath, shouldNotUseLockFile);
                dependencyResolutionConfiguration.FileResolveConfigurations.Add(manifestFileRelativePath, resolveOption);
            }
            catch (Exception ex)
            {
                // Caught per manifest, so one unreadable or failing entry is logged and left out
                // while the rest are still added.
                _logger.Warning($"Fail to add {manifestFileRelativePath} to resolution", ex);
            }
        }

        // Runs after the loop even when no options were added, with the scan id passed as text.
        await _storeManifestFiles.Store(baseDirectory, _scanArguments.ScanId.ToString(), manifestFilesRelativePaths);
        return dependencyResolutionConfiguration;
    }

    private IEnumerable<string> GetManifests(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths
            .Where(filePath =>
                _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("pyproject.toml")
                || _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("poetry.lock"));
    }

    private string? GetLockFilePath(string manifestFilePath)
    {
        var directoryName = _fileSystem.Path.GetDirectoryName(manifestFilePath) ?? string.Empty;
        var lockFilePath = _fileSystem.Path.Combine(directoryName, "poetry.lock");

        if (!_fileSystem.File.Exists(lockFilePath))
        {
            return null;
        }

        return lockFilePath;
    }

    /// <summary>
    /// Same test as the environment analyzer: a missing file counts as Poetry, and any trimmed line
    /// starting with [tool.poetry] marks the file as Poetry.
    /// </summary>
    private async Task<bool> IsNotPoetry(string manifestFilePath)
    {
        if (!_fileSystem.File.Exists(manifestFilePath))
        {
            return false;
        }

        var firstLine = await _fileSystem.File.ReadLinesAsync(manifestFilePath, _cancellationToken)
            .Where(c => !string.IsNullOrEmpty(c))
            .FirstOrDefaultAsync(s => s.Trim().StartsWith("[tool.poetry]"), _cancellationToken);

        return string.IsNullOrEmpty(firstLine);
    }
}
