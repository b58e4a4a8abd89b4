/*
 * Turns the scanned file list into per-file Go resolve options, timed under a PackageManager tag
 * of GoModules. Each go.mod or go.sum path is combined with the base directory and paired with a
 * go.sum in the same directory if one exists on disk. A go.sum therefore pairs with itself and is
 * flagged as not to be resolved. A failure for one file is logged and skipped, and after the loop
 * all matched paths are handed to the manifest store under the scan id.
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
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreManifestFiles;

namespace Peldera.SourceResolver.GoModules;

public sealed class GoModulesResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IScanArguments _scanArguments;
    private readonly IStoreManifestFiles _storeManifestFiles;

    public GoModulesResolveOptionsAnalyzer(
        IFileSystem fileSystem,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider,
        IStoreManifestFiles storeManifestFiles)
    {
        _fileSystem = fileSystem;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _storeManifestFiles = storeManifestFiles;
    }

    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(
        IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var pmTag = new Dictionary<string, string>
        {
            {"PackageManager", ResolvingModuleType.GoModules.ToString()}
        };
        return await _executionTimeCollector
            .CollectExecutionTimeForPackageManagerAsync(
                () => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory),
                "ResolveOptionsAnalyzerPM", pmTag);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(
        IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var result = new DependencyResolutionConfiguration();
        // Materialized so the same list feeds both the loop and the store call; the store receives
        // every matched path, even ones whose options failed.
        var relativeManifestFilesPaths = GetManifests(relativeFilePaths).ToArray();

        foreach (var relativeManifestPath in relativeManifestFilesPaths)
        {
            try
            {
                var manifestFilePath = _fileSystem.Path.Combine(baseDirectory, relativeManifestPath);
                var lockFile = GetLockFilePath(manifestFilePath);
                // Ordinal string equality of two built paths. Example with base /repo: app/go.sum
                // gives manifest /repo/app/go.sum and lock /repo/app/go.sum, so true; app/go.mod
                // with a sibling go.sum gives lock /repo/app/go.sum, so false; without one, lock
                // is null and the flag is false.
                var fileShouldNotBeResolved = manifestFilePath == lockFile;
                var resolveOptions = new GoModulesResolveOptions(manifestFilePath, lockFile, fileShouldNotBeResolved);
                // Keyed by the relative path, while the options hold the combined path.
                result.FileResolveConfigurations.Add(relativeManifestPath, resolveOptions);
            }
            catch (Exception err)
            {
                // Catching per file keeps one bad path from dropping the rest of the
                // configurations.
                _logger.Warning($"Fail to add {relativeManifestPath} to resolution", err);
            }
        }

        await _storeManifestFiles.Store(baseDirectory, _scanArguments.ScanId.ToString(), relativeManifestFilesPaths);
        return result;
    }

    private IEnumerable<string> GetManifests(IEnumerable<string> relativeFilePaths)
        => relativeFilePaths.Where(filePath =>
            _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("go.mod") ||
            _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("go.sum"));

    private string? GetLockFilePath(string manifestFilePath)
    {
        var parentDirectory = _fileSystem.Path.GetDirectoryName(manifestFilePath);
        // Null for a path with no parent directory, such as a root; the file then gets no lock
        // file.
        if (parentDirectory == null)
            return null;
        var lockFilePath = _fileSystem.Path.Combine(parentDirectory, "go.sum");
        return _fileSystem.File.Exists(lockFilePath) ? lockFilePath : null;
    }
}
