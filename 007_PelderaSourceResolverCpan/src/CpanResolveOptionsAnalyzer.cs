/*
 * Builds the per-file resolution configuration for CPAN, timed under a package-manager metric
 * tagged Cpan. When the CPAN feature flag is off it returns an empty configuration and stores
 * nothing. Otherwise each path named cpanfile or cpanfile.snapshot, ignoring case, gets fresh
 * CpanResolveOptions. The matched paths are then handed to the manifest store under the current
 * scan id.
 */
namespace Peldera.SourceResolver.Cpan;

using System.IO.Abstractions;
using Infrastructure;
using Infrastructure.FeatureFlags;
using Infrastructure.MetricsCollectors;
using Infrastructure.ScanArgumentsConfiguration;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Model;
using PackageManagersDomain;
using PackageManagersDomain.DependencyResolution;
using PackageManagersDomain.NewTreeBuilder;
using PackageManagersDomain.StoreManifestFiles;

public sealed class CpanResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private IExtendedLogger _logger;
    private IExecutionTimeCollector _executionTimeCollector;
    private IStoreManifestFiles _storeManifestFiles;
    private IFileSystem _fileSystem;
    private IFeatureFlagsProvider _featureFlagsProvider;
    private readonly IScanArguments _scanArguments;

    public CpanResolveOptionsAnalyzer(IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider,
        IStoreManifestFiles storeManifestFiles,
        IFileSystem fileSystem,
        IFeatureFlagsProvider featureFlagsProvider)
    {
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _storeManifestFiles = storeManifestFiles;
        _fileSystem = fileSystem;
        _featureFlagsProvider = featureFlagsProvider;

        // Scan arguments are read once here, and the scan id used when storing manifests comes
        // from this read.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        return _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(() => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory),
            "ResolveOptionsAnalyzerPM",
            new Dictionary<string, string>
            {
                {"PackageManager", ResolvingModuleType.Cpan.ToString()}
            });
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var dependencyResolutionConfiguration = new DependencyResolutionConfiguration();
        var flags = _featureFlagsProvider.GetFeatureFlags();

        if (!flags.CpanEnabled)
        {
            return dependencyResolutionConfiguration;
        }

        // A deferred query: the loop and the later Store call each work from this same filter,
        // which is evaluated again on each enumeration.
        IEnumerable<string> manifestFiles = GetManifestFiles(relativeFilePaths);

        foreach (var filePath in manifestFiles)
        {
            try
            {
                _logger.Debug("Found cpan file: " + filePath);
                // Every matched file gets its own options instance; if adding one entry throws, it
                // is logged and the loop moves on to the next.
                dependencyResolutionConfiguration.FileResolveConfigurations.Add(filePath, new CpanResolveOptions());
            }
            catch (Exception e)
            {
                _logger.Info("Fail to add " + filePath + " to resolution", e);
            }
        }

        // All matched paths are passed on, including any whose Add failed above; with no match
        // Store is still called, with an empty sequence.
        await _storeManifestFiles.Store(baseDirectory, _scanArguments.ScanId.ToString(), manifestFiles);

        return dependencyResolutionConfiguration;
    }

    private IEnumerable<string> GetManifestFiles(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths.Where(filePath => 
        {
            string? fileName = _fileSystem.Path.GetFileName(filePath);
            // A null file name counts as no match.
            return fileName != null && (fileName.EqualsIgnoreCase("cpanfile") || fileName.EqualsIgnoreCase("cpanfile.snapshot"));
        });
    }
}
