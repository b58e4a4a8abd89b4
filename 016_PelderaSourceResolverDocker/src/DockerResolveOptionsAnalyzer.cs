/*
 * Builds the Docker part of the dependency resolution configuration from the scan's file list,
 * timed under the "ResolveOptionsAnalyzerPM" metric with a Docker package-manager property. If
 * container scanning is disabled, the configuration comes back empty. Explicit images from the
 * scan arguments take precedence and produce a single image-mode entry. Otherwise the Dockerfile*
 * matches produce a single file-mode entry, the build-argument files are added to the ignore list,
 * and the matched Dockerfiles are stored for the scan.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreManifestFiles;

namespace Peldera.SourceResolver.Docker;

public sealed class DockerResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IScanArguments _scanArguments;
    private readonly IStoreManifestFiles _storeManifestFiles;

    public DockerResolveOptionsAnalyzer(IExtendedLogger logger, IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider, IStoreManifestFiles storeManifestFiles)
    {
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _storeManifestFiles = storeManifestFiles;
    }

    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var properties = new Dictionary<string, string>()
        {
            { "PackageManager", ResolvingModuleType.Docker.ToString() }
        };

        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(
            () => GenerateResolveOptionsAnalyzer(baseDirectory, relativeFilePaths),
            "ResolveOptionsAnalyzerPM", properties);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(string baseDirectory, IEnumerable<string> relativeFilePaths)
    {
        var configuration = new DependencyResolutionConfiguration();
        // Returns an empty configuration without inspecting any files.
        if (!_scanArguments.EnableContainerScan)
        {
            return configuration;
        }

        try
        {
            if (_scanArguments.ContainersImages?.Count > 0)
            {
                // All images go into one options object keyed by the first image. For example, the
                // images ["app:1", "db:2"] give one entry under "app:1" that holds both images.
                configuration.FileResolveConfigurations.Add(_scanArguments.ContainersImages.First(), new DockerResolveOptions(_scanArguments.ContainersImages));
            }
            else
            {
                var manifests = GetManifests(relativeFilePaths);
                var argumentsConfigurationFiles = GetBuildArgumentsConfigurationFiles(relativeFilePaths);

                // Build-argument files are ignored even when no Dockerfile matches.
                if (argumentsConfigurationFiles.Any())
                {
                    configuration.IgnoreFiles.AddRange(argumentsConfigurationFiles);
                }

                if (manifests.Any())
                {
                    // manifests and argumentsConfigurationFiles are lazy Where queries over
                    // relativeFilePaths, so every enumeration (Any, First, and later use of the
                    // options) filters the paths again.
                    var resolveOptions = new DockerResolveOptions(manifests, argumentsConfigurationFiles);
                    // A single entry covers all Dockerfiles, keyed by the first matching path.
                    configuration.FileResolveConfigurations.Add(manifests.First(), resolveOptions);
                    // Storing runs after the entry has been added, so if it throws, the catch
                    // below still returns the configuration with that entry in it.
                    await _storeManifestFiles.Store(baseDirectory, _scanArguments.ScanId.ToString(), manifests);
                }
            }
        }
        catch (Exception e)
        {
            // The failure is swallowed, and the caller receives whatever had been added to the
            // configuration before the exception.
            _logger.Warning("Fail to generate resolve options for container scan.", e);
        }

        return configuration;
    }

    private static IEnumerable<string> GetManifests(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths.Where(filePath => Constants.ContainerScanFilePattern.IsMatchingAnyPattern(filePath));
    }

    /// <summary>
    /// These matches also become the settings files of the file-mode options.
    /// </summary>
    private static IEnumerable<string> GetBuildArgumentsConfigurationFiles(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths.Where(filePath => Constants.BuildArgumentConfigurationFilePattern.IsMatchingAnyPattern(filePath));
    }
}
