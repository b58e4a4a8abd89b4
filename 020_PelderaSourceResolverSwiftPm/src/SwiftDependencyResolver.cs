/*
 * Resolves one SwiftPM manifest into dependency results, choosing among several outcomes. Options
 * that are not SwiftPM options, or are flagged as ignored, get a should-not-be-resolved result at
 * once. Otherwise the normal flow, timed by the execution-time collector, either runs the SwiftPM
 * command and parses its output or reads the Package.resolved file. A missing prerequisite yields
 * a not-available result; any other failure yields a failed result or, when the scan allows
 * partial results, a timed run of the fallback system.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.SwiftPm.DependencyResolution;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.SwiftPm;

public sealed class SwiftDependencyResolver : IDependencyResolver
{
    private readonly ISwiftPmCommandExecutor _commandExecutor;
    private readonly IScanArguments _scanArguments;
    private readonly IExtendedLogger _logger;
    private readonly ISwiftPmResultsBuilder _resultsBuilder;
    private readonly ISwiftPmFallbackSystem _fallbackSystem;
    private readonly IExecutionTimeCollector _executionTimeCollector;

    public SwiftDependencyResolver(IScanArgumentsProvider scanArgumentsProvider,
                                   ISwiftPmCommandExecutor commandExecutor,
                                   ISwiftPmResultsBuilder resultsBuilder,
                                   ISwiftPmFallbackSystem fallbackSystem,
                                   IExtendedLogger logger,
                                   IExecutionTimeCollector executionTimeCollector)
    {
        _logger = logger;
        _resultsBuilder = resultsBuilder;
        _fallbackSystem = fallbackSystem;
        _commandExecutor = commandExecutor;
        // Scan arguments are read once here and reused for every call.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _executionTimeCollector = executionTimeCollector;
    }

    /// <summary>
    /// Both public entry points share one implementation; only the parameter order differs.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string manifestFileRelativePath, ResolveOptions resolveOptions)
    {
        return ResolveDependencies(resolveOptions, manifestFileRelativePath, baseDirectory);
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(ResolveOptions resolveOptions, string baseDirectory,
                                                                                    string manifestFileRelativePath)
    {
        return ResolveDependencies(resolveOptions, manifestFileRelativePath, baseDirectory);
    }

    private async Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(ResolveOptions resolveOptions, string manifestFileRelativePath,
                                                                                    string baseDirectory)
    {
        // A null options value also fails the type pattern and takes this branch.
        if (resolveOptions is not SwiftPmResolveOptions swiftPmResolveOptions || swiftPmResolveOptions.ShouldBeIgnored)
        {
            _logger.Debug("This file should not be resolved by SwiftPm", manifestFileRelativePath);

            return _resultsBuilder.GetShouldNotBeResolvedResult(manifestFileRelativePath).ToArray();
        }

        try
        {
            // Timed under the same flow name as the fallback run; the last argument is false here
            // and true there.
            return await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
                                                               () => ResolveDependenciesNormalFlow(baseDirectory, manifestFileRelativePath, swiftPmResolveOptions.ShouldExecuteCommand),
                                                               "DependencyResolver",
                                                               manifestFileRelativePath,
                                                               ResolvingModuleType.SwiftPm.ToString(),
                                                               false);
        }
        catch (PrerequisiteException e)
        {
            // Caught before the general handler, so a missing prerequisite is reported as not
            // available instead of triggering the fallback.
            e.Log(_logger);

            return _resultsBuilder.GetSwiftPmNotAvailableResult(manifestFileRelativePath, e.Message).ToArray();
        }
        catch (Exception e)
        {
            // Without partial results enabled, any failure ends in a failed result and no fallback
            // is tried.
            if (!_scanArguments.ShouldResolvePartialResults)
            {
                _logger.Warning(e.Message, e);

                return _resultsBuilder.GetFailedResult(manifestFileRelativePath, e.Message).ToArray();
            }

            _logger.Info("SwiftDependencyResolver could not resolve in standard way, working with fallback logic", e);

            // Exceptions thrown by the fallback itself are not caught and reach the caller.
            return await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(() => ResolveDependenciesFallbackFlow(manifestFileRelativePath),
                                                               "DependencyResolver",
                                                               manifestFileRelativePath,
                                                               ResolvingModuleType.SwiftPm.ToString(),
                                                               true);
        }
    }

    private async Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNormalFlow(string baseDirectory,
                                                                                              string manifestFileRelativePath,
                                                                                              bool shouldExecuteCommand)
    {
        // The options analyzer clears this flag only for a Package.resolved with no Package.swift
        // beside it, so that case reads the lock file without running a command.
        if (shouldExecuteCommand)
        {
            var commandResult = await _commandExecutor.ExecuteDependencyResolutionCommand(manifestFileRelativePath);
            // ToArray makes any deferred parsing run here, inside the caller's try and timing.
            return _resultsBuilder.GetResolutionResults(manifestFileRelativePath, commandResult.Output).ToArray();
        }

        return _resultsBuilder.GetPackageResolvedResults(baseDirectory, manifestFileRelativePath).ToArray();
    }

    private async Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesFallbackFlow(string manifestFileRelativePath)
    {
        // Awaits the fallback and materializes its results.
        return (await _fallbackSystem.GetResolutionResults(manifestFileRelativePath)).ToArray();
    }
}
