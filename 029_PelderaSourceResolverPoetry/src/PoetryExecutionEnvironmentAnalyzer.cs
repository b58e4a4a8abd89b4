/*
 * Reports at most one Poetry execution environment for a scan by checking the candidate manifests
 * in order and stopping at the first that qualifies. It uses the same name filter, Poetry-marker
 * test and lock-file lookup as the resolve-options analyzer, but only needs a yes or no answer.
 * File reads use the scan cancellation token taken at construction.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;

namespace Peldera.SourceResolver.Poetry;

/// <summary>
/// Tells the scan that a Poetry environment is needed when a Poetry manifest other than
/// poetry.lock itself is found, with or without a poetry.lock beside it.
/// </summary>
[ExcludeFromCodeCoverage]
internal sealed class PoetryExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly CancellationToken _cancellationToken;

    public PoetryExecutionEnvironmentAnalyzer(IFileSystem fileSystem,
        IExtendedLogger logger,
        ICancellationTokenProvider cancellationTokenProvider)
    {
        _logger = logger;
        _fileSystem = fileSystem;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    /// <summary>
    /// Returns on the first qualifying manifest, so several Poetry projects still yield a single
    /// entry; when no manifest qualifies, the result is an empty sequence.
    /// </summary>
    public async Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var manifests = GetManifests(relativeFilePaths);
        foreach (var manifestFile in manifests)
        {
            var manifestFilePath = _fileSystem.Path.Combine(baseDirectory, manifestFile);
            var shouldNotIncludeManifest = await IsNotPoetry(manifestFilePath);
            // An entry whose path ends in poetry.lock is never skipped here even though it has no
            // [tool.poetry] line. A manifest that does not exist also passes, because IsNotPoetry
            // returns false for it.
            if (shouldNotIncludeManifest && !(manifestFilePath.EndsWith("poetry.lock")))
            {
                continue;
            }

            var lockFilePath = GetLockFilePath(manifestFilePath);
            // The manifest itself is the lock file, so it adds no environment; a pyproject.toml
            // counts whether or not its lock file exists.
            var shouldNotUseLockFile = manifestFilePath == lockFilePath;
            if (!shouldNotUseLockFile)
            {
                _logger.ExecutionEnvironmentAdded(ExecutionEnvironment.Poetry);
                return ExecutionEnvironment.Poetry.ToSingleItemArray();
            }
        }

        return Enumerable.Empty<ExecutionEnvironment>();
    }

    private IEnumerable<string> GetManifests(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths
            .Where(filePath =>
                _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("pyproject.toml")
                || _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("poetry.lock"));
    }

    /// <summary>
    /// Looks only beside the manifest. Null means there is no poetry.lock there, and a path with no
    /// directory part combines with an empty string to give a bare poetry.lock.
    /// </summary>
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
    /// Reads non-empty lines until one, after trimming, starts with [tool.poetry], and stops at the
    /// first match. A header such as [tool.poetry.dependencies] also matches. Returns true only
    /// when the file exists and no such line is found.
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
