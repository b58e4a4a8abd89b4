/*
 * Resolves one Poetry manifest into a dependency result, times each run, and records the outcome
 * on a shared dependency-resolution service. Each run resets that service and checks the options.
 * The Poetry service then writes the tree into the shared service. Finally the module type,
 * status, manifest path and message are set on it, and it returns the finished result in the old
 * or new tree shape. Failures do not propagate: they become a result whose status and message
 * describe the error.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Poetry.Services;

namespace Peldera.SourceResolver.Poetry;

public sealed class PoetryDependencyResolver : IDependencyResolver
{
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IPoetryService _poetryService;
    private readonly IScanArguments _scanArguments;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;

    public PoetryDependencyResolver(IDependencyResolutionService dependencyResolutionService,
        IPoetryService poetryService,
        IScanArgumentsProvider scanArgumentsProvider,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector)
    {
        _dependencyResolutionService = dependencyResolutionService;
        _poetryService = poetryService;
        // The scan arguments are read once here; their ShouldUseNewTreeStructure flag picks the
        // result shape for every call.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
    }

    /// <summary>
    /// Runs the build under the DependencyResolver timing flow, tagged with the manifest path and
    /// the Poetry module name.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory,
        string relativeFilePath,
        ResolveOptions resolveOptions)
    {
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(() =>
                BuildDependencyResolutionResults(resolveOptions, baseDirectory, relativeFilePath),
            "DependencyResolver",
            relativeFilePath,
            ResolvingModuleType.Poetry.ToString());
    }

    /// <summary>
    /// Does the same as ResolveDependencies with the parameters in another order; the tree shape
    /// comes from the scan arguments, not from which method is called.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(ResolveOptions resolveOptions,
        string baseDirectory,
        string relativeFilePath)
    {
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(() =>
                BuildDependencyResolutionResults(resolveOptions, baseDirectory, relativeFilePath),
            "DependencyResolver",
            relativeFilePath,
            ResolvingModuleType.Poetry.ToString());
    }

    private async Task<IEnumerable<DependencyResolutionResult>> BuildDependencyResolutionResults(ResolveOptions resolveOptions,
        string baseDirectory,
        string relativeFilePath)
    {
        _logger.Info("Started Poetry ResolveDependencies");
        // Called first so the tree and the fields set later all belong to this manifest; the
        // Poetry service writes the shared service and GetDependencyResolutionResult reads it
        // back.
        _dependencyResolutionService.ResetDependencyResolution();

        // Both checks must pass: options of another type, or Poetry options whose DependencyType
        // is not POETRY, get a placeholder result with null contents and no status.
        if (resolveOptions is not PoetryResolveOptions poetryResolveOptions || resolveOptions.DependencyType != DependencyType.POETRY)
        {
            _logger.Debug("This project should not be resolved by Poetry");
            return _scanArguments.ShouldUseNewTreeStructure
                ? new DependencyResolutionResultV2(null!, null!).ToArray()
                : new DependencyResolutionResultV1(null!).ToArray();
        }

        // Set when the manifest path is itself the lock file, so a poetry.lock entry is reported
        // as ShouldNotBeResolved rather than resolved twice.
        if (poetryResolveOptions.FileShouldNotBeResolved)
        {
            return
                GetDependencyResolutionResult(DependencyResolverStatus.ShouldNotBeResolved, relativeFilePath)
                    .ToArray();
        }

        try
        {
            await _poetryService.ResolveDependencyTree(poetryResolveOptions,
                baseDirectory,
                relativeFilePath,
                _dependencyResolutionService);

            // Reached only when ResolveDependencyTree returned without throwing, so FullResults
            // means the tree is already in the shared service.
            return GetDependencyResolutionResult(DependencyResolverStatus.FullResults,
                    relativeFilePath)
                .ToArray();
        }
        catch (PackageManagerException ex)
        {
            // These exceptions log themselves and keep their own Status, so a specific reason
            // reaches the result instead of the generic FailedToResolve used below.
            ex.Log(_logger);
            return GetDependencyResolutionResult(ex.Status, relativeFilePath, ex.Message)
                .ToArray();
        }
        catch (Exception ex)
        {
            _logger.Warning(ex.Message, ex);
            return GetDependencyResolutionResult(DependencyResolverStatus.FailedToResolve, relativeFilePath, ex.Message)
                .ToArray();
        }
    }

    /// <summary>
    /// The setters must run before the End call that returns the result built from the shared
    /// service; a null message is stored as an empty string.
    /// </summary>
    private DependencyResolutionResult GetDependencyResolutionResult(DependencyResolverStatus dependencyResolverStatus, string manifestFileRelativePath,
        string? message = null)
    {
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Poetry);
        _dependencyResolutionService.SetDependencyResolverStatus(dependencyResolverStatus);
        _dependencyResolutionService.SetPackageManagerFile(manifestFileRelativePath);
        _dependencyResolutionService.SetMessage(message ?? string.Empty);
        if (!_scanArguments.ShouldUseNewTreeStructure)
        {
            return _dependencyResolutionService.EndDependencyResolutionOldTree();
        }

        return _dependencyResolutionService.EndDependencyResolution();
    }
}
