/*
 * Resolves the dependencies of one build.sbt file by driving a shared, stateful dependency
 * resolution service. Each run resets that service, records the file and module type, and presets
 * the status to sbt-not-available before checking that sbt is installed. A clean sbt run is tried
 * first. If it throws a PackageManagerException, the captured output is used to plant placeholder
 * modules and rerun, and the results are marked partial. Failures are recorded on the service as a
 * status and message instead of being thrown. The accumulated results are then closed out in the
 * new or old tree format, chosen by the scan arguments.
 */
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;
using Peldera.SourceResolver.Sbt.Models;
using Peldera.SourceResolver.Sbt.Services;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using CollectionsExtensions = Peldera.Infra.EnumerableExtensions;
using System.Threading.Tasks;
using System.IO.Abstractions;

namespace Peldera.SourceResolver.Sbt;

public sealed class SbtDependencyResolver : IDependencyResolver
{
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IExtendedLogger _logger;
    private readonly ISbtFallbackService _sbtFallbackService;
    private readonly IScanArguments _scanArguments;
    private readonly ISbtService _sbtService;
    private readonly ISbtCommandExecutor _sbtCommandExecutor;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IFileSystem _fileSystem;

    public SbtDependencyResolver(
        ISbtService sbtService,
        ISbtCommandExecutor sbtCommandExecutor,
        ISbtFallbackService sbtFallbackService,
        IScanArgumentsProvider scanArgumentsProvider,
        IDependencyResolutionService dependencyResolutionService,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IFileSystem fileSystem)
    {
        _sbtService = sbtService;
        _sbtCommandExecutor = sbtCommandExecutor;
        _sbtFallbackService = sbtFallbackService;
        // Scan arguments are read once here, so a change made after construction does not affect
        // ShouldUseNewTreeStructure.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _dependencyResolutionService = dependencyResolutionService;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _fileSystem = fileSystem;
    }

    /// <summary>
    /// Both public entry points ignore resolveOptions and only differ in parameter order; each runs
    /// the same Resolve path.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(
        string baseDirectory, 
        string relativeFilePath, 
        ResolveOptions resolveOptions) => Resolve(baseDirectory, relativeFilePath);

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(
        ResolveOptions resolveOptions,
        string baseDirectory,
        string relativeFilePath) => Resolve(baseDirectory, relativeFilePath);
    
    /// <summary>
    /// Not async, so the Ensure checks throw synchronously to the caller rather than inside a
    /// faulted task, and before the shared service is touched.
    /// </summary>
    private Task<IEnumerable<DependencyResolutionResult>> Resolve(string baseDirectory, string relativeFilePath)
    {
        Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
        Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);
        
        var pmFullFilePath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
        return TryResolveDependencies(relativeFilePath, pmFullFilePath);
    }
    
    private async Task<IEnumerable<DependencyResolutionResult>> TryResolveDependencies(
        string relativeFilePath, 
        string fullFilePath)
    {
        // The reset must come first because the service keeps state between files; the following
        // setters then describe this run.
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Sbt);
        // Preset so the early return below reports the missing sbt; every later path overwrites
        // this status.
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.SbtNotAvailable);
        // When sbt is missing, the result is closed with only the not-available status set; no
        // exception is raised.
        if (await _sbtCommandExecutor.IsInstalled(_fileSystem.FileInfo.New(fullFilePath).DirectoryName) is false)
        {
            _logger.Error("Sbt package manager is not installed");
            return EndDependencyResolution();
        }

        // Exceptions from both the clean run and the fallback retry land here. A
        // PackageManagerException keeps its own status; anything else becomes FailedToResolve.
        try
        {
            await GenerateDependencyTree(fullFilePath, relativeFilePath);
        }
        catch (PackageManagerException exception)
        {
            exception.Log(_logger);
            _dependencyResolutionService.SetDependencyResolverStatus(exception.Status);
            _dependencyResolutionService.SetMessage("Package manager error in SbtDependencyResolver - " + exception.Message);
        }
        catch (Exception exception)
        {
            _logger.Warning("SbtDependencyResolver failed.", exception);
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
            _dependencyResolutionService.SetMessage("SbtDependencyResolver failed - " + exception.Message);
        }

        // Results are returned even after a failure and contain whatever status, message and
        // dependencies were recorded before it.
        return EndDependencyResolution();
    }

    /// <summary>
    /// The clean attempt runs first. Only a PackageManagerException triggers the retry, which
    /// reuses that exception's Output. An exception thrown by the retry itself propagates to
    /// TryResolveDependencies. The bool each attempt returns is discarded.
    /// </summary>
    private async Task GenerateDependencyTree(string fullFilePath, string relativeFilePath)
    {
        try
        {
            async Task<bool> ResolveCleanTreeDependencies() => await ResolveTreeDependencies(fullFilePath);
            _ = await _executionTimeCollector.CollectExecutionTimeForPackageManagerSyncAsync(
                ResolveCleanTreeDependencies,
                "ResolveTreeDependenciesPM");
        }
        catch (PackageManagerException exception)
        {
            // If exception.Output is null or whitespace, this retry behaves like another clean run
            // and is not marked partial.
            async Task<bool> ResolveCurrentStateTreeDependencies() =>
                await ResolveTreeDependencies(fullFilePath, exception.Output);
            _ = await _executionTimeCollector.CollectExecutionTimeForPackageManagerSyncAsync(
                ResolveCurrentStateTreeDependencies,
                "ResolveCurrentStateTreeDependenciesPM");
        }
    }

    private async Task<bool> ResolveTreeDependencies(string fullFilePath, string? output = null)
    {
        // The presence of sbt output is what selects fallback mode. For example, null gives a full
        // run, while any non-blank text gives the fallback flow.
        var isPartialResults = output.IsNullOrWhitespace() is false;
        var dependencyServiceResolutionResults = isPartialResults 
            ? await TryFallbackFlow(fullFilePath, output) 
            : await _sbtService.ResolveDependencies(fullFilePath);

        foreach (var dependencyServiceResolutionResult in dependencyServiceResolutionResults)
        {
            // Every result is flagged before its text-tree rows are merged into the shared
            // service, so all results of one run carry the same flag.
            dependencyServiceResolutionResult.IsPartialResult = isPartialResults;
            TextTreeDependencyResolver<SbtTextTreeRow>.ResolveTreeDependencies(
                dependencyServiceResolutionResult.Dependencies,
                _dependencyResolutionService);
        }

        // Set only after all results are merged. A throw during merging leaves the status to the
        // caller's catch block.
        _dependencyResolutionService.SetDependencyResolverStatus(isPartialResults ? DependencyResolverStatus.PartialResults : DependencyResolverStatus.FullResults);
        return isPartialResults;
    }

    /// <summary>
    /// Placeholder folders are created before the rerun and removed in finally, whether the rerun
    /// succeeds or throws. The exception is logged and rethrown so the caller records it. If
    /// GenerateFallbackFiles itself throws, there is nothing to remove.
    /// </summary>
    private async Task<IEnumerable<DependencyServiceResolutionResult<SbtTextTreeRow>>> TryFallbackFlow(
        string fullFilePath, string output)
    {
        var createdFolders = await _sbtFallbackService.GenerateFallbackFiles(output);
        try
        {
            return await _sbtService.ResolveDependencies(fullFilePath);
        }
        catch (Exception exception)
        {
            _logger.Warning(exception.Message, exception);
            throw;
        }
        finally
        {
            _sbtFallbackService.RemoveFallbackFiles(createdFolders);
        }
    }

    private IEnumerable<DependencyResolutionResult> EndDependencyResolution()
    {
        var resolutionResults = _scanArguments.ShouldUseNewTreeStructure
            ? _dependencyResolutionService.EndDependencyResolution()
            : _dependencyResolutionService.EndDependencyResolutionOldTree();
        // Materialised so the caller gets a fixed array rather than a lazy sequence over the
        // service.
        return resolutionResults.ToArray();
    }
}
