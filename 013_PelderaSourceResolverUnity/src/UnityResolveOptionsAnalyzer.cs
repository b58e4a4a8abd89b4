/*
 * Turns a repository's list of relative file paths into per-manifest Unity resolve options, and
 * records which files resolution will read. For each manifest.json it checks for
 * packages-lock.json in the same folder. When that file exists the lock drives resolution;
 * otherwise package.json files exactly one folder below the manifest's folder are passed on as
 * bundled packages. The whole pass is timed under a package manager metric, and the gathered paths
 * are stored under the scan id before the configuration is returned.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Infra;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreManifestFiles;

namespace Peldera.SourceResolver.Unity;

public sealed class UnityResolveOptionsAnalyzer(
    IFileSystem fileSystem,
    IExtendedLogger logger,
    IExecutionTimeCollector executionTimeCollector,
    IScanArgumentsProvider scanArgumentsProvider,
    IStoreManifestFiles storeManifestFiles) : IResolveOptionsAnalyzer
{
    private readonly IFileSystem _fileSystem = fileSystem;
    private readonly IExtendedLogger _logger = logger;
    private readonly IExecutionTimeCollector _executionTimeCollector = executionTimeCollector;
    private readonly IScanArguments _scanArguments = scanArgumentsProvider.GetScanArguments();
    private readonly IStoreManifestFiles _storeManifestFiles = storeManifestFiles;

    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var customMetrics = new Dictionary<string, string>
        {
            {"PackageManager", ResolvingModuleType.Unity.ToString()}
        };
        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(
            () => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory),
            "ResolveOptionsAnalyzerPM",
            customMetrics);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var dependencyResolutionConfiguration = new DependencyResolutionConfiguration();

        // The query stays lazy and is enumerated directly, while the separate list copy collects
        // every path to store, so adding to the list does not disturb the loop.
        var manifestRelativeFilePaths = GetManifests(relativeFilePaths);
        var manifestRelativeFilePathsList = manifestRelativeFilePaths.ToList();
        foreach (var manifestRelativeFilePath in manifestRelativeFilePaths)
        {
            try
            {
                var manifestFilePath = _fileSystem.Path.Combine(baseDirectory, manifestRelativeFilePath);
                // The lock path is always the manifest's folder plus the lock file name. For
                // example, "/repo/Packages/manifest.json" gives
                // "/repo/Packages/packages-lock.json".
                var lockFilePath = GetLockFilePath(manifestFilePath);

                if (!lockFilePath.IsNullOrEmpty())
                {
                    manifestRelativeFilePathsList.Add(_fileSystem.Path.GetRelativePath(baseDirectory, lockFilePath));
                }

                // When a lock file exists no bundled package paths are passed, since the lock
                // lists nested dependencies itself.
                var hasLockFile = _fileSystem.File.Exists(lockFilePath);

                IEnumerable<string> transitivePaths = hasLockFile
                    ? new List<string>()
                    : GetPackageManifestTransitiveDependencies(relativeFilePaths, manifestRelativeFilePath);

                manifestRelativeFilePathsList.AddRange(transitivePaths);

                var unityResolveOptions = new UnityResolveOptions(
                    manifestFilePath,
                    lockFilePath,
                    hasLockFile,
                    transitivePaths);

                dependencyResolutionConfiguration.FileResolveConfigurations.Add(manifestRelativeFilePath, unityResolveOptions);
            }
            catch (Exception e)
            {
                _logger.Warning("Fail to add " + manifestRelativeFilePath + " to resolution", e);
            }
        }

        // Every manifest, lock and bundled path gathered above is stored under this scan's id,
        // relative to baseDirectory.
        await _storeManifestFiles.Store(baseDirectory, _scanArguments.ScanId.ToString(), manifestRelativeFilePathsList);
        return dependencyResolutionConfiguration;
    }

    /// <summary>
    /// Keeps files named package.json whose path starts with the manifest's folder and whose
    /// grandparent folder is exactly that folder. For manifest "Packages/manifest.json",
    /// "Packages/com.x/package.json" is kept, but "Packages/com.x/sub/package.json" is dropped
    /// because its grandparent is "Packages/com.x". The result is lazy and is re-evaluated each
    /// time it is enumerated.
    /// </summary>
    private IEnumerable<string> GetPackageManifestTransitiveDependencies(IEnumerable<string> relativeFilePaths, string manifestFile)
    {
        var manifestDirectory = _fileSystem.Path.GetDirectoryName(manifestFile) ?? string.Empty;
        return relativeFilePaths
            .Where(filename => _fileSystem.Path.GetFileName(filename).Equals(Constants.TransitiveManifestFileName))
            .Where(filename => filename.StartsWith(manifestDirectory))
            .Where(filename => manifestDirectory.Equals(_fileSystem.Path.GetDirectoryName(_fileSystem.Path.GetDirectoryName(filename))));
    }

    private string GetLockFilePath(string manifestFilePath)
    {
        return _fileSystem.Path.Combine(
            _fileSystem.Path.GetDirectoryName(manifestFilePath) ?? string.Empty,
            Constants.LockFileName);
    }

    /// <summary>
    /// Matches the exact file name manifest.json, in any folder, case-sensitively.
    /// </summary>
    private IEnumerable<string> GetManifests(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths
            .Where(filename => Constants.ManifestFileName.Equals(_fileSystem.Path.GetFileName(filename)));
    }
}
