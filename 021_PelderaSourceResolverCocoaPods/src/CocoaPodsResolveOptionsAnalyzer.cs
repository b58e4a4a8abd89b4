/*
 * Builds the resolution configuration for a scan, and the whole run is timed under a CocoaPods
 * package-manager tag. Each relative path whose file name is Podfile or Podfile.lock becomes a
 * key. Its value is CocoaPodsResolveOptions holding the full path and, when a Podfile.lock exists
 * in the same directory, that lock file's full path. A failure on one path is logged and the loop
 * moves on. Afterwards, all matched paths are handed to the manifest store under the scan id.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.StoreManifestFiles;

namespace Peldera.SourceResolver.CocoaPods;

public sealed class CocoaPodsResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IScanArguments _scanArguments;
    private readonly IStoreManifestFiles _storeManifestFiles;

    public CocoaPodsResolveOptionsAnalyzer(
        IFileSystem fileSystem,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider,
        IStoreManifestFiles storeManifestFiles)
    {
        _logger = logger;
        _fileSystem = fileSystem;
        _executionTimeCollector = executionTimeCollector;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _storeManifestFiles = storeManifestFiles;
    }
    
    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var tags = new Dictionary<string, string>{{"PackageManager",ResolvingModuleType.CocoaPods.ToString()}};
        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(()=>GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory), "ResolveOptionsAnalyzerPM",tags);
    }
    
    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var dependencyResolutionConfiguration = new DependencyResolutionConfiguration();
        // GetManifestFiles returns a lazy query, so the Store call below enumerates the input
        // paths a second time.
        var manifestFiles = GetManifestFiles(relativeFilePaths);
        foreach (var relativeFilePath in manifestFiles)
        {
            try
            {
                var fullFilePath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
                
                _logger.Debug($"Found Podfile: {relativeFilePath}");
                
                // Example: base /repo and ios/Podfile give full path /repo/ios/Podfile, with lock
                // /repo/ios/Podfile.lock if that file exists and an empty string otherwise.
                dependencyResolutionConfiguration.FileResolveConfigurations.Add(
                    relativeFilePath,
                    new CocoaPodsResolveOptions(
                        fullFilePath,
                        GetLockFile(fullFilePath)));
            }
            catch (Exception e)
            {
                _logger.Warning($"Fail to add {relativeFilePath} to resolution", e);
            }
        }

        // Store receives every matched path, including any whose configuration entry failed above.
        await _storeManifestFiles.Store(baseDirectory, _scanArguments.ScanId.ToString(), manifestFiles);

        return dependencyResolutionConfiguration;
    }

    private IEnumerable<string> GetManifestFiles(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths
            .Where(filePath => 
                _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase(Constants.ManifestFileName) ||
                _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase(Constants.LockFileName)
            );
    }
    
    /// <summary>
    /// For a Podfile.lock entry the lock found is the file itself, e.g. /repo/ios/Podfile.lock maps
    /// to /repo/ios/Podfile.lock; the resolver skips such entries.
    /// </summary>
    private string GetLockFile(string manifestFileFullPath)
    {
        var directory = _fileSystem.Path.GetDirectoryName(manifestFileFullPath) ?? string.Empty;
        var fullLockFilePath = _fileSystem.Path.Combine(directory,Constants.LockFileName);
        var isLockFileArgumentsMissing = !_fileSystem.File.Exists(fullLockFilePath);
        
        // An empty directory yields empty whatever the existence check said. The result is
        // therefore either empty or a path inside the manifest's own directory.
        if (string.IsNullOrEmpty(directory) || isLockFileArgumentsMissing)
        {
            return string.Empty;
        }
        
        _logger.Debug($"Found Podfile.lock: {fullLockFilePath}");
        return fullLockFilePath;
    }
}
