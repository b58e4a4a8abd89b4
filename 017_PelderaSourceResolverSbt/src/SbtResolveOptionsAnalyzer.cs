/*
 * Builds the resolution configuration for one scan. It keeps the paths that match the build.sbt
 * pattern, maps each to ResolveOptions naming SbtDependencyResolver, and hands the same paths to
 * the manifest store under the scan id. The store also receives build.properties and .sbtopts as
 * additional patterns. The whole step runs inside the execution time collector under
 * "ResolveOptionsAnalyzerPM", tagged with the sbt package manager name. The store call runs even
 * when no sbt file matched, receiving an empty sequence.
 */
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreManifestFiles;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Sbt;

public sealed class SbtResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IScanArguments _scanArguments;
    private readonly IStoreManifestFiles _storeManifestFiles;

    public SbtResolveOptionsAnalyzer(
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider,
        IStoreManifestFiles storeManifestFiles)
    {
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _storeManifestFiles = storeManifestFiles;
    }

    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(
        IEnumerable<string> relativeFilePaths,
        string baseDirectory)
    {
        // Extra metric data attached to the timing; the tag value is the enum name of
        // ResolvingModuleType.Sbt.
        var commonAdditionalData = new Dictionary<string, string>
        {
            { "PackageManager", ResolvingModuleType.Sbt.ToString() }
        };
        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(
            () => GenerateResolveOptionsAnalyzer(baseDirectory, relativeFilePaths),
            "ResolveOptionsAnalyzerPM", 
            commonAdditionalData);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(
        string baseDirectory,
        IEnumerable<string> relativeFilePaths)
    {
        var dependencyResolutionConfiguration = new DependencyResolutionConfiguration();

        // Lazy filter: it is evaluated once by the loop and again when Store enumerates it.
        var sbtFilePaths = GetManifestFilesRelativePaths(new SbtResolutionConfiguration(), relativeFilePaths);
        foreach (var sbtFilePath in sbtFilePaths)
        {
            // A failing add for one path is logged and skipped, so the remaining paths are still
            // configured.
            try
            {
                _logger.Debug("Found sbt file: " + sbtFilePath);
                dependencyResolutionConfiguration.FileResolveConfigurations.Add(
                    sbtFilePath,
                    new ResolveOptions(DependencyType.SBT, nameof(SbtDependencyResolver)));
            }
            catch (Exception exception)
            {
                _logger.Warning("Fail to add " + sbtFilePath + " to resolution", exception);
            }
        }
        
        // Besides the build.sbt files themselves, files matching these sbt settings patterns are
        // stored too.
        var additionalFilePatterns = new ScanFilePattern("build.properties", ".sbtopts");
        await _storeManifestFiles.Store(
            baseDirectory,
            _scanArguments.ScanId.ToString(),
            sbtFilePaths,
            additionalFilePatterns);
        return dependencyResolutionConfiguration;
    }

    /// <summary>
    /// Static, and applies the configuration's pattern to each relative path unchanged.
    /// </summary>
    private static IEnumerable<string> GetManifestFilesRelativePaths(
        IResolutionConfiguration sbtResolutionConfiguration, 
        IEnumerable<string> relativeFilePaths) => relativeFilePaths
            .Where(filePath => sbtResolutionConfiguration.SupportedFilePatterns.IsMatchingAnyPattern(filePath));
}
