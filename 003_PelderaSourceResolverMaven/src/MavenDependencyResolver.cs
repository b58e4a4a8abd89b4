/*
 * Resolves one pom.xml manifest into dependency results, using a shared dependency resolution
 * service that the Maven services fill in. Each call first resets that service for the manifest.
 * When the options ask to ignore private repositories, it goes straight to the native Maven API.
 * Otherwise it runs the standard Maven service, and if that throws while partial results are
 * enabled, it resets again and falls back to the native API. Results are read from the service at
 * the end, in the new or old tree shape as the scan arguments choose, and each step is timed
 * through the execution time collector.
 */
namespace Peldera.SourceResolver.Maven;

internal sealed class MavenDependencyResolver : IDependencyResolver
{
    private readonly IMavenService _mavenService;
    private readonly INativeMavenApiService _nativeMavenApiService;
    private readonly IScanArguments _scanArguments;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IFileSystem _fileSystem;

    public MavenDependencyResolver(
        IMavenService mavenService,
        INativeMavenApiService nativeMavenApiService,
        IScanArgumentsProvider scanArgumentsProvider,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IDependencyResolutionService dependencyResolutionService,
        IFileSystem fileSystem)
    {
        _mavenService = mavenService;
        _nativeMavenApiService = nativeMavenApiService;
        // Scan arguments are fetched once here and reused for every manifest this instance
        // resolves.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _dependencyResolutionService = dependencyResolutionService;
        _fileSystem = fileSystem;
    }

    /// <summary>
    /// Both public entry points share one implementation and differ only in parameter order. The
    /// tree shape comes from the scan arguments, not from which entry point is called.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions)
    {
        return Resolve(baseDirectory, relativeFilePath, resolveOptions);
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(ResolveOptions resolveOptions, string baseDirectory, string relativeFilePath)
    {
        return Resolve(baseDirectory, relativeFilePath, resolveOptions);
    }

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions)
    {
        // Only MavenResolveOptions are accepted, and the cast below relies on this check.
        Ensure.That("Resolve options are not from Maven", resolveOptions is MavenResolveOptions);
        var options = (MavenResolveOptions)resolveOptions;
        var pathSettingsFile = options.ConfigFileFullPath;
        // Gives the manifest's folder under the base: "/repo" and "app/pom.xml" give "/repo/app".
        // A bare "pom.xml" has an empty folder name, so the result is the base itself.
        var workingDirectory = _fileSystem.Path.Combine(baseDirectory, _fileSystem.Path.GetDirectoryName(relativeFilePath) ?? string.Empty);

        // Status starts as FailedToResolve, so it stays failed unless the Maven services change
        // it.
        ResetDependencyResolution(relativeFilePath);

        if (options.IgnorePrivateRepos)
        {
            _logger.Info($"Skipping standard logic for manifest: {relativeFilePath}");
            // The native API's boolean outcome is discarded here; failure shows only through the
            // status and message it sets.
            await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync<bool>(() => RunMavenNativeApi(options, baseDirectory, relativeFilePath), "DependencyResolver", relativeFilePath, ResolvingModuleType.Maven.ToString(), false);
            return EndDependencyResolution();
        }

        try
        {
            await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync<bool>(
                () => _mavenService.TryResolveDependencies(_dependencyResolutionService, options, workingDirectory, relativeFilePath, pathSettingsFile), "DependencyResolver", relativeFilePath, ResolvingModuleType.Maven.ToString(), false);
        }
        catch (Exception exception) when (_scanArguments.ShouldResolvePartialResults && exception is not InvalidFileException)
        {
            _logger.Info("MavenDependencyResolver could not resolve in standard way, working with fallback logic", exception);
            // Resetting again discards whatever the failed standard attempt left in the shared
            // service.
            ResetDependencyResolution(relativeFilePath);

            await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync<bool>(() => RunMavenNativeApi(options, baseDirectory, relativeFilePath), "DependencyResolver", relativeFilePath, ResolvingModuleType.Maven.ToString(), true);
        }

        return EndDependencyResolution();
    }

    private void ResetDependencyResolution(string relativeFilePath)
    {
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Maven);
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
    }

    private async Task<bool> RunMavenNativeApi(MavenResolveOptions options, string baseDirectory, string relativeFilePath)
    {
        try
        {
            await _nativeMavenApiService.TryResolvePartialResults(
                _dependencyResolutionService,
                baseDirectory,
                relativeFilePath,
                options.IgnorePrivateRepos,
                ResolvingModuleType.Maven);
        }
        catch (MavenApiException exception)
        {
            // Only MavenApiException becomes a failed status with a message; any other exception
            // propagates to Resolve.
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
            _dependencyResolutionService.SetMessage($"Maven package manager failed - {exception.Message}");
            _logger.Warning(exception.Message, exception);
            return false;
        }

        return true;
    }

    private IEnumerable<DependencyResolutionResult> EndDependencyResolution()
    {
        // ToArray materializes the results before they are returned.
        return _scanArguments.ShouldUseNewTreeStructure
            ? _dependencyResolutionService.EndDependencyResolution().ToArray()
            : _dependencyResolutionService.EndDependencyResolutionOldTree().ToArray();
    }
}
