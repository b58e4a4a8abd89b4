/*
 * Resolves Go module dependencies for one manifest path by generating a dependency graph, parsing
 * it into a shared, stateful dependency resolution service, and returning that service's finished
 * result. Both public entry points funnel into BuildResolutionResult, which screens the options,
 * then times the normal flow. If that flow throws and partial results are allowed, it times a
 * fallback flow instead. Every outcome, failures included, is built through the same sequence on
 * the service: reset, set the manifest path and module type, set message and status, then end
 * resolution. At each end point, the ShouldUseNewTreeStructure scan argument picks between the
 * new-tree and old-tree result forms.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.GoModules.GraphGenerator;
using Peldera.SourceResolver.GoModules.GraphParser;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.GoModules;

public sealed class GoModulesDependencyResolver : IDependencyResolver
{
    /// <summary>
    /// Accumulates state across calls, and every result path resets it first so data from a
    /// previous file does not carry into the next result.
    /// </summary>
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IGraphGeneratorService _graphGeneratorService;
    private readonly IGraphParserService _parserService;
    private readonly IScanArguments _scanArguments;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;

    public GoModulesDependencyResolver(
        IDependencyResolutionService dependencyResolutionService,
        IGraphGeneratorService graphGeneratorService,
        IScanArgumentsProvider scanArgumentsProvider,
        IGraphParserService parserService,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector)
    {
        _dependencyResolutionService = dependencyResolutionService;
        // Read once here; every later branch on tree structure or partial results uses this
        // captured object.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _graphGeneratorService = graphGeneratorService;
        _parserService = parserService;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(
        string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions)
        => BuildResolutionResult(resolveOptions, baseDirectory, relativeFilePath);

    /// <summary>
    /// Same as ResolveDependencies; only the parameter order differs.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(
        ResolveOptions resolveOptions, string baseDirectory, string relativeFilePath)
        => BuildResolutionResult(resolveOptions, baseDirectory, relativeFilePath);

    private async Task<IEnumerable<DependencyResolutionResult>> BuildResolutionResult(
        ResolveOptions resolveOptions, string baseDirectory, string relativeFilePath)
    {
        _logger.Info("Started GoModules ResolveDependencies");

        // Options of another type, or Go options carrying a different dependency type, give an
        // empty result with null contents rather than an error; the pattern also binds options for
        // the rest of the method.
        if (resolveOptions is not GoModulesResolveOptions options || resolveOptions.DependencyType != DependencyType.GOMODULES)
        {
            _logger.Debug("This project should not be resolved by GoModules");
            return _scanArguments.ShouldUseNewTreeStructure
                ? new DependencyResolutionResultV2(null, null).ToArray()
                : new DependencyResolutionResultV1(null).ToArray();
        }

        // Checked before timing starts, so these files get no execution-time measurement and no
        // generator call.
        if (options.FileShouldNotBeResolved)
            return GetShouldNotBeResolvedResult(relativeFilePath).ToArray();

        DependencyResolutionResult results;
        try
        {
            // The final false marks this timing as the normal flow; the fallback call below passes
            // true.
            results = await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
                () => TryNormalFlow(baseDirectory, relativeFilePath, options),
                "DependencyResolver", relativeFilePath, ResolvingModuleType.GoModules.ToString(), false);
        }
        catch (PrerequisiteException ex)
        {
            // A missing prerequisite is reported as PrerequisiteFailed rather than
            // FailedToResolve, and the fallback flow is not tried.
            ex.Log(_logger);
            return GetNotAvailableResult(relativeFilePath, ex.Message).ToArray();
        }
        catch (Exception ex)
        {
            // Without partial results, any other exception ends in a FailedToResolve result carrying the
            // exception message.
            if (!_scanArguments.ShouldResolvePartialResults)
            {
                _logger.Warning(ex.Message, ex);
                return GetFailedResult(relativeFilePath, ex.Message).ToArray();
            }

            // The fallback runs inside the catch block, so anything it throws leaves this method;
            // TryFallBackFlow catches generation errors itself and turns them into a failed
            // result.
            results = await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
                () => TryFallBackFlow(baseDirectory, relativeFilePath),
                "DependencyResolver", relativeFilePath, ResolvingModuleType.GoModules.ToString(), true);
        }

        return results.ToArray();
    }

    private async Task<DependencyResolutionResult> TryNormalFlow(
        string baseDirectory, string relativeFilePath, GoModulesResolveOptions options)
    {
        var graphGenerationResult = await _graphGeneratorService.GenerateDependenciesGraph(
            baseDirectory, relativeFilePath, options);

        // A null result or any nonzero exit code gives FailedToResolve with the generator's error
        // message, or a null message when there is no result, and parsing is skipped.
        if (graphGenerationResult == null || graphGenerationResult.ExitCode != 0)
            return GetFailedResult(relativeFilePath, graphGenerationResult?.ErrorMessage);

        PopulateDependencyResolutionService(relativeFilePath, graphGenerationResult);

        // The end call consumes what the parse step stored on the service; which end call runs
        // depends only on the scan argument.
        return _scanArguments.ShouldUseNewTreeStructure
            ? _dependencyResolutionService.EndDependencyResolution()
            : _dependencyResolutionService.EndDependencyResolutionOldTree();
    }

    private async Task<DependencyResolutionResult> TryFallBackFlow(string baseDirectory, string relativeFilePath)
    {
        GraphGenerationResult graphGenerationResult;
        try
        {
            _logger.Info("GoModules could not resolve in standard way, working with fallback logic");
            graphGenerationResult = await _graphGeneratorService.GenerateDependenciesGraphFallback(
                baseDirectory, relativeFilePath);
        }
        catch (Exception err)
        {
            _logger.Warning(err.Message, err);
            // A failure here becomes a synthetic result with exit code 1, so the check below turns
            // it into FailedToResolve with the exception message instead of it escaping the outer
            // catch block.
            graphGenerationResult = new GraphGenerationResult { ErrorMessage = err.Message, ExitCode = 1 };
        }

        if (graphGenerationResult == null || graphGenerationResult.ExitCode != 0)
            return GetFailedResult(relativeFilePath, graphGenerationResult?.ErrorMessage);

        PopulateDependencyResolutionService(relativeFilePath, graphGenerationResult);

        return _scanArguments.ShouldUseNewTreeStructure
            ? _dependencyResolutionService.EndDependencyResolution()
            : _dependencyResolutionService.EndDependencyResolutionOldTree();
    }

    private void PopulateDependencyResolutionService(
        string relativeFilePath, GraphGenerationResult graphGenerationResult)
    {
        // Reset must come first because the parser writes into this same service instance, and
        // stale entries from an earlier call would otherwise mix into this result.
        _dependencyResolutionService.ResetDependencyResolution();
        SetDefaultResolutionValues(relativeFilePath);
        try
        {
            // A parse error does not propagate. It becomes a FailedToResolve status on the service, so the
            // caller still gets a result object.
            _parserService.ParseGraph(_dependencyResolutionService, graphGenerationResult.Output);
            // Only reached when parsing did not throw; a graph marked IsFallback yields
            // PartialResults, otherwise FullResults.
            _dependencyResolutionService.SetDependencyResolverStatus(
                graphGenerationResult.IsFallback ? DependencyResolverStatus.PartialResults : DependencyResolverStatus.FullResults);
        }
        catch (Exception ex)
        {
            _logger.Warning(ex.Message, ex);
            _dependencyResolutionService.SetMessage(ex.Message);
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
        }
    }

    /// <summary>
    /// Builds a result with only the manifest path, module type and ShouldNotBeResolved status; no
    /// message is set and no graph is generated.
    /// </summary>
    private DependencyResolutionResult GetShouldNotBeResolvedResult(string manifestFileRelativePath)
    {
        _dependencyResolutionService.ResetDependencyResolution();
        SetDefaultResolutionValues(manifestFileRelativePath);
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.ShouldNotBeResolved);

        return _scanArguments.ShouldUseNewTreeStructure
            ? _dependencyResolutionService.EndDependencyResolution()
            : _dependencyResolutionService.EndDependencyResolutionOldTree();
    }

    /// <summary>
    /// Same reset-and-end sequence as the failed result, but with PrerequisiteFailed status; the
    /// message is the PrerequisiteException text.
    /// </summary>
    private DependencyResolutionResult GetNotAvailableResult(string manifestFileRelativePath, string? errorMessage)
    {
        _dependencyResolutionService.ResetDependencyResolution();
        SetDefaultResolutionValues(manifestFileRelativePath);
        _dependencyResolutionService.SetMessage(errorMessage);
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.PrerequisiteFailed);

        return _scanArguments.ShouldUseNewTreeStructure
            ? _dependencyResolutionService.EndDependencyResolution()
            : _dependencyResolutionService.EndDependencyResolutionOldTree();
    }

    /// <summary>
    /// Shared by both flows and the generic exception path; errorMessage may be null, for example
    /// when the generator returned no result.
    /// </summary>
    private DependencyResolutionResult GetFailedResult(string manifestFileRelativePath, string? errorMessage)
    {
        _dependencyResolutionService.ResetDependencyResolution();
        SetDefaultResolutionValues(manifestFileRelativePath);
        _dependencyResolutionService.SetMessage(errorMessage);
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);

        return _scanArguments.ShouldUseNewTreeStructure
            ? _dependencyResolutionService.EndDependencyResolution()
            : _dependencyResolutionService.EndDependencyResolutionOldTree();
    }

    /// <summary>
    /// Every result path calls this right after the reset, so each result names the manifest path
    /// it came from and GoModules as its module type.
    /// </summary>
    private void SetDefaultResolutionValues(string relativeFilePath)
    {
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.GoModules);
    }
}
