/*
 * Builds per-manifest Maven resolve options for a scan. It selects the pom.xml files ordered by
 * directory depth, decides once whether private repositories mean the standard resolution should
 * be skipped, and gives every manifest the same options along with the settings.xml path. It then
 * passes the manifest list to the manifest store under the scan id. The whole generation is timed
 * under a Maven package manager tag.
 */
namespace Peldera.SourceResolver.Maven;

internal sealed class MavenResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private readonly IConfigurationFileProvider _configurationFileProvider;
    private readonly IPrivateRepositoryChecker _privateRepositoryChecker;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IScanArguments _scanArguments;
    private readonly IStoreManifestFiles _storeManifestFiles;

    public MavenResolveOptionsAnalyzer(
        IConfigurationFileProvider configurationFileProvider,
        IPrivateRepositoryChecker privateRepositoryChecker,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider,
        IStoreManifestFiles storeManifestFiles)
    {
        _configurationFileProvider = configurationFileProvider;
        _privateRepositoryChecker = privateRepositoryChecker;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _storeManifestFiles = storeManifestFiles;
    }

    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var tags = new Dictionary<string, string> { ["PackageManager"] = ResolvingModuleType.Maven.ToString() };
        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync<DependencyResolutionConfiguration>(() => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory), "ResolveOptionsAnalyzerPM", tags);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var result = new DependencyResolutionConfiguration();
        // One settings.xml path lookup is shared by every manifest's options.
        var pathAppSettingsFile = _configurationFileProvider.GetConfigurationFilePath(baseDirectory, "settings.xml");
        // OrderByPathHierarchy returns an array, so the filtered list is built once and reused by
        // the check, the loop and the store call.
        var manifestFilesRelativePaths = GetManifests(relativeFilePaths);

        // The private repository check runs only when partial results are enabled. One manifest
        // with private repositories sets the flag for all of them, which sends every manifest
        // straight to the native API in the resolver.
        var ignorePrivateRepos = _scanArguments.ShouldResolvePartialResults && await HasPrivateRepos(baseDirectory, manifestFilesRelativePaths);

        foreach (var manifestFilePath in manifestFilesRelativePaths)
        {
            try
            {
                result.FileResolveConfigurations.Add(manifestFilePath, new MavenResolveOptions(ignorePrivateRepos, pathAppSettingsFile));
            }
            catch (Exception ex)
            {
                // A manifest that cannot be added is logged and skipped, so the others are still
                // configured.
                _logger.Warning($"Fail to add {manifestFilePath} to resolution", ex);
            }
        }

        var scanFilePattern = new ScanFilePattern("settings.xml");
        // Runs after the loop whatever the per-manifest failures were, with the scan id passed as
        // a string.
        await _storeManifestFiles.Store(baseDirectory, _scanArguments.ScanId.ToString(), manifestFilesRelativePaths, scanFilePattern);
        return result;
    }

    private async Task<bool> HasPrivateRepos(string baseDirectory, IEnumerable<string> manifestFiles)
    {
        var ignorePrivateRepos = false;
        try
        {
            foreach (var manifestFilePath in manifestFiles)
            {
                _logger.Info("Searching for private repositories in: " + manifestFilePath);
                // Stops at the first manifest with private repositories, so the rest are not
                // inspected.
                if (await _privateRepositoryChecker.HasPrivateRepositories(baseDirectory, manifestFilePath))
                {
                    ignorePrivateRepos = true;
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Warning("Unexpected error validating if the manifest files have private repositories.", ex);
            // Any error counts as having private repositories, which moves resolution onto the
            // native API path.
            ignorePrivateRepos = true;
        }

        return ignorePrivateRepos;
    }

    private static IEnumerable<string> GetManifests(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths.Where(filePath => Path.GetFileName(filePath).EqualsIgnoreCase("pom.xml")).OrderByPathHierarchy();
    }
}
