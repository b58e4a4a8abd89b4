/*
 * Resolves a Composer manifest by running the primary Composer service and, when the scan allows
 * partial results, running the fallback service if the first attempt failed or produced no
 * dependencies. Both public entry points share Resolve and differ only in which end-resolution
 * call turns the collected state into a result. Both attempts write into the same injected
 * resolution service, which is reset at the start of each one, so nothing from the primary run
 * survives into the fallback run. Each attempt is timed through the execution time collector.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Threading.Tasks;
using Autofac.Features.Indexed;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Composer.Services;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Composer
{
    public sealed class ComposerDependencyResolver : IDependencyResolver
    {
        private readonly IScanArguments _scanArguments;
        private readonly IComposerService _composerService;
        /// <summary>
        /// Looked up under its own key. IsFallbackNeeded treats a null value as "no fallback
        /// available".
        /// </summary>
        private readonly IComposerService _composerFallbackService;
        private readonly IDependencyResolutionService _dependencyResolutionService;
        private readonly IExtendedLogger _logger;
        private readonly IExecutionTimeCollector _executionTimeCollector;
        private readonly IFileSystem _fileSystem;

        public ComposerDependencyResolver(
            IIndex<string, IComposerService> composerServices,
            IScanArgumentsProvider scanArgumentsProvider,
            IDependencyResolutionService dependencyResolutionService,
            IExtendedLogger logger,
            IExecutionTimeCollector executionTimeCollector,
            IFileSystem fileSystem)
        {
            _scanArguments = scanArgumentsProvider.GetScanArguments();
            // The keys equal the nameof values used for the keyed registrations in
            // ComposerRegistrarModule, so renaming either service class changes the key on both
            // sides.
            _composerService = composerServices["ComposerService"];
            _composerFallbackService = composerServices["ComposerFallbackService"];
            _dependencyResolutionService = dependencyResolutionService;
            _logger = logger;
            _executionTimeCollector = executionTimeCollector;
            _fileSystem = fileSystem;
        }

        public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(
            string baseDirectory,
            string relativeFilePath,
            ResolveOptions resolveOptions)
        {
            // The old-tree flow finishes through EndDependencyResolutionOldTree. Otherwise it is
            // identical to the new-tree entry point below.
            return Resolve(baseDirectory, relativeFilePath, service => service.EndDependencyResolutionOldTree());
        }

        public Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(
            ResolveOptions resolveOptions,
            string baseDirectory,
            string relativeFilePath)
        {
            return Resolve(baseDirectory, relativeFilePath, service => service.EndDependencyResolution());
        }

        /// <summary>
        /// Runs the primary attempt, checks its result, and either returns it as an array or reruns
        /// through the fallback service and returns that result instead. For example, a primary run
        /// that ends with CommandExecutionFailed and a fallback that ends with FullResults returns
        /// the fallback result with its status downgraded to PartialResults.
        /// </summary>
        private async Task<IEnumerable<DependencyResolutionResult>> Resolve(
            string baseDirectory,
            string relativeFilePath,
            Func<IDependencyResolutionService, DependencyResolutionResult> endResolution)
        {
            // Both paths are checked before they are combined, so empty or whitespace input fails
            // here rather than producing a bogus full path.
            Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
            Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);
            var fullFilePath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);

            var dependenciesScan = await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
                () => TryResolveDependencies(_composerService, relativeFilePath, fullFilePath),
                "DependencyResolver",
                relativeFilePath,
                ResolvingModuleType.Composer.ToString());

            // The result is built from the service state right after the first attempt. The
            // fallback run resets that state, so both checks below must be taken from this first
            // result.
            var result = endResolution(dependenciesScan);
            var hasFailure = HasDependencyResolutionFailed(result);
            var noDependencies = EmptyDependencies(result);
            if (!IsFallbackNeeded(hasFailure, noDependencies))
            {
                return result.ToArray();
            }

            _logger.Info($"Could not resolve {relativeFilePath} in standard way, working with fallback logic");
            dependenciesScan = await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
                () => TryResolveDependencies(_composerFallbackService, relativeFilePath, fullFilePath),
                "DependencyResolver",
                relativeFilePath,
                ResolvingModuleType.Composer.ToString(),
                true);
            // The primary result is discarded here. Only the fallback result is returned, even if
            // the fallback failed too.
            result = endResolution(dependenciesScan);
            // Only a run that first failed counts as partial; an empty first run rescued by the
            // fallback keeps FullResults.
            if (hasFailure && result.DependencyResolverStatus == DependencyResolverStatus.FullResults)
            {
                MarkAsPartialResult(result);
            }

            return result.ToArray();
        }

        private bool IsFallbackNeeded(bool hasFailure, bool noDependencies)
        {
            // Skipped files and a missing package manager leave ComposerNotAvailable or ShouldNotBeResolved
            // status, so only an empty count can trigger the fallback for them.
            return _scanArguments.ShouldResolvePartialResults && _composerFallbackService != null &&
                   (hasFailure || noDependencies);
        }

        /// <summary>
        /// Only these two statuses count as failure. ComposerNotAvailable and ShouldNotBeResolved
        /// do not.
        /// </summary>
        private static bool HasDependencyResolutionFailed(DependencyResolutionResult result)
        {
            var status = result.DependencyResolverStatus;
            return status == DependencyResolverStatus.FailedToResolve ||
                   status == DependencyResolverStatus.CommandExecutionFailed;
        }

        /// <summary>
        /// A null result is not counted as empty.
        /// </summary>
        private static bool EmptyDependencies(DependencyResolutionResult result)
        {
            return result != null && result.GetDependenciesCount() == 0;
        }

        private static void MarkAsPartialResult(DependencyResolutionResult result)
        {
            result.DependencyResolverStatus = DependencyResolverStatus.PartialResults;
        }

        /// <summary>
        /// Prepares the shared resolution service for one attempt, runs the given Composer service
        /// against the file, and records the outcome status. It always returns the same shared
        /// service instance, which the caller passes to the end-resolution delegate.
        /// </summary>
        private async Task<IDependencyResolutionService> TryResolveDependencies(
            IComposerService service,
            string relativeFilePath,
            string fullFilePath)
        {
            // The reset is needed because the fallback attempt reuses the service that the primary
            // attempt filled.
            _dependencyResolutionService.ResetDependencyResolution();
            _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
            _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Composer);
            // This default status is the one that remains when Composer is not installed.
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.ComposerNotAvailable);

            // A skipped file gets ShouldNotBeResolved before any installation check runs.
            if (!ShouldResolveFile(fullFilePath))
            {
                _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.ShouldNotBeResolved);
                return _dependencyResolutionService;
            }

            // A missing package manager is logged but leaves the ComposerNotAvailable status, not a
            // failure.
            if (!await service.IsInstalled())
            {
                _logger.Error("Composer package manager is not installed");
                return _dependencyResolutionService;
            }

            try
            {
                await service.ResolveDependencies(_dependencyResolutionService, fullFilePath);
                // FullResults is set only after the service returns without throwing.
                _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
            }
            catch (PackageManagerException e)
            {
                // The exception supplies its own status. Whether the fallback can follow depends
                // on whether that status is FailedToResolve or CommandExecutionFailed.
                e.Log(_logger);
                _dependencyResolutionService.SetDependencyResolverStatus(e.Status);
                _dependencyResolutionService.SetMessage("Composer package manager failed - " + e.Message);
            }
            catch (Exception e)
            {
                _logger.Warning($"{nameof(ComposerDependencyResolver)} failed.", e);
                // Any other exception is reported as FailedToResolve, which makes the fallback
                // eligible.
                _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
                _dependencyResolutionService.SetMessage($"{nameof(ComposerDependencyResolver)} failed - " + e.Message);
            }

            return _dependencyResolutionService;
        }

        /// <summary>
        /// Matches only the file name, case-insensitively. For example, "app/Composer.JSON" is
        /// resolved, but "app/composer.lock" is skipped even though the analyzers accept it.
        /// </summary>
        private bool ShouldResolveFile(string fullFilePath)
        {
            var shouldResolve = _fileSystem.Path.GetFileName(fullFilePath).EqualsIgnoreCase("composer.json");
            if (!shouldResolve)
            {
                _logger.Debug($"ComposerService skipped {fullFilePath}");
            }

            return shouldResolve;
        }
    }
}
