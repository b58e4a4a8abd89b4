/*
 * Builds the per-manifest resolve options for a NuGet scan and stores the relevant files, timed as
 * a package manager step. Three passes fill one map from relative file path to options. First,
 * manifests under a nuget.config found in the scan get that config. Then the remaining manifests
 * get the configuration file provider's nuget.config path, or none. Both of these passes use
 * TryAdd, so an earlier entry is never overwritten. Finally, legacy manifests get plain options
 * naming the legacy resolver. All manifests, found nuget.config files and legacy manifests are
 * then stored under the scan ID.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.Services;
using Peldera.SourceResolver.PackageManagersDomain.StoreManifestFiles;
using System.IO.Abstractions;
using Peldera.Infra;

namespace Peldera.SourceResolver.Nuget;

public sealed class NugetResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private readonly IConfigurationFileProvider _configurationFileProvider;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IScanArguments _scanArguments;
    private readonly IStoreManifestFiles _storeManifestFiles;
    private readonly IFileSystem _fileSystem;

    public NugetResolveOptionsAnalyzer(
        IConfigurationFileProvider configurationFileProvider,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider,
        IStoreManifestFiles storeManifestFiles,
        IFileSystem fileSystem)
    {
        _configurationFileProvider = configurationFileProvider;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _storeManifestFiles = storeManifestFiles;
        _fileSystem = fileSystem;
    }

    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(
        IEnumerable<string> relativeFilePaths,
        string baseDirectory)
    {
        Dictionary<string, string> metricProperties = new() { { "PackageManager", ResolvingModuleType.Nuget.ToString() } };
        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(
            () => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory),
            "ResolveOptionsAnalyzerPM",
            metricProperties);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(
        IEnumerable<string> relativeFilePaths,
        string baseDirectory)
    {
        var dependencyResolutionConfiguration = new DependencyResolutionConfiguration();

        // Fallback config from the configuration file provider, used only for manifests that no
        // scanned nuget.config covers; null here leads to Maybe None.
        var notInitializedNugetConfigFilePath = _configurationFileProvider.GetConfigurationFilePath(baseDirectory, "nuget.config");

        // The match is case-insensitive, so NuGet.Config also counts. Longer paths come first, so
        // a nested config claims its manifests before a parent's: "src/app/nuget.config" is
        // handled before "nuget.config", and TryAdd then leaves a manifest in src/app on the
        // nested one.
        var nugetConfigPaths = relativeFilePaths
            .Where(s => _fileSystem.Path.GetFileName(s).Equals("nuget.config", StringComparison.InvariantCultureIgnoreCase))
            .OrderByDescending(s => s.Length);
        foreach (var nugetConfig in nugetConfigPaths)
        {
            try
            {
                // A config at the scan root has an empty directory name; the null fallback also
                // gives an empty string.
                var nugetFileDirectory = _fileSystem.Path.GetDirectoryName(nugetConfig) ?? string.Empty;

                IEnumerable<string> manifests = GetManifests(relativeFilePaths)
                    .Where(s => PathUtil.IsSameOrUnderDirectory(_fileSystem.Path, s, nugetFileDirectory));
                // The options carry the config path joined to the base directory, not the relative
                // one.
                var newNugetConfigFilePath = _fileSystem.Path.Combine(baseDirectory, nugetConfig);
                foreach (var manifest in manifests)
                {
                    dependencyResolutionConfiguration.FileResolveConfigurations.TryAdd(manifest, new NugetResolveOptions(Maybe<string>.Set(newNugetConfigFilePath)));
                }
            }
            catch (Exception exception)
            {
                // A failure for one config is logged and the loop moves on; manifests it would
                // have claimed can still get the fallback in the next pass.
                LogException(nugetConfig, exception);
            }
        }

        var manifestRelativePaths = GetManifests(relativeFilePaths);
        foreach (var manifest in manifestRelativePaths)
        {
            try
            {
                // Skips manifests that a scanned nuget.config already claimed.
                if (dependencyResolutionConfiguration.FileResolveConfigurations.TryGetValue(manifest, out _)) continue;
                Maybe<string> packageConfigFilePath = notInitializedNugetConfigFilePath == null
                    ? Maybe<string>.None
                    : Maybe<string>.Set(notInitializedNugetConfigFilePath);
                dependencyResolutionConfiguration.FileResolveConfigurations.TryAdd(manifest, new NugetResolveOptions(packageConfigFilePath));
            }
            catch (Exception exception)
            {
                LogException(manifest, exception);
            }
        }

        var legacyManifestRelativePaths = GetLegacyManifestFiles(relativeFilePaths);
        foreach (var manifest in legacyManifestRelativePaths)
        {
            // Legacy manifests use plain ResolveOptions whose resolver name matches the named
            // registration of NugetLegacyDependencyResolver.
            dependencyResolutionConfiguration.FileResolveConfigurations.Add(manifest, new ResolveOptions(DependencyType.NUGET,  "NugetLegacyDependencyResolver"));
        }

        // These LINQ sequences are deferred, so the filters and the config sort run again when
        // this combined sequence is enumerated.
        var relativeFilesToStore = manifestRelativePaths
            .Concat(nugetConfigPaths)
            .Concat(legacyManifestRelativePaths);
        await _storeManifestFiles.Store(baseDirectory, _scanArguments.ScanId.ToString(), relativeFilesToStore);

        return dependencyResolutionConfiguration;
    }

    private static IEnumerable<string> GetManifests(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths
            .Where(s => Constants.ManifestFilePattern.IsMatchingAnyPattern(s));
    }

    private static IEnumerable<string> GetLegacyManifestFiles(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths
            .Where(s => Constants.LegacyManifestFilePattern.IsMatchingAnyPattern(s));
    }

    private void LogException(string fileName, Exception ex)
    {
        // Removes every character invalid in a file name before logging, which includes '/' on
        // both Windows and Unix, so "src/app/nuget.config" is logged as "srcappnuget.config".
        var cleanFileName = _fileSystem.Path.GetInvalidFileNameChars()
                    .Select(c => $"{c}")
                    .Aggregate(fileName, (acc, cur) => acc.Replace(cur, ""));
        _logger.Warning($"Fail to add {cleanFileName} to resolution",
            ex);
    }
}
