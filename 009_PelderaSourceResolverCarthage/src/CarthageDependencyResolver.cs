/*
 * Resolves one Carthage manifest into dependency results by driving a stateful dependency
 * resolution service. Both public entry points validate the options, then run the same Resolve
 * delegate inside a per-file execution-time measurement. Resolve either marks the file
 * FileNotFound, when a Cartfile.resolved beside it supplies the tree, or reads the manifest and
 * passes it to the hierarchy builder. On the parsing path the service is reset, tagged with module
 * type and file, filled, and given a status, in that order. The result is produced by ending
 * resolution in the old or new tree format, chosen from scan arguments.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Carthage.Services;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.Infra;

namespace Peldera.SourceResolver.Carthage
{
    public sealed class CarthageDependencyResolver : IDependencyResolver
    {
        private readonly IExtendedLogger _logger;
        private readonly IDependencyResolutionService _dependencyResolutionService;
        private readonly ICarthageHierarchyBuilder _carthageHierarchyBuilder;
        private readonly IScanArguments _scanArguments;
        private readonly IExecutionTimeCollector _executionTimeCollector;
        private readonly IFileSystem _fileSystem;

        public CarthageDependencyResolver(
            IExtendedLogger logger,
            IDependencyResolutionService dependencyResolutionService,
            ICarthageHierarchyBuilder carthageHierarchyBuilder,
            IScanArgumentsProvider scanArgumentsProvider,
            IExecutionTimeCollector executionTimeCollector,
            IFileSystem fileSystem)
        {
            _logger = logger;
            _dependencyResolutionService = dependencyResolutionService;
            _carthageHierarchyBuilder = carthageHierarchyBuilder;
            // Scan arguments are fetched once here and reused by every call, so the tree format
            // picked in EndDependencyResolution stays the same for this instance.
            _scanArguments = scanArgumentsProvider.GetScanArguments();
            _executionTimeCollector = executionTimeCollector;
            _fileSystem = fileSystem;
        }

        public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory,
            string relativeFilePath, ResolveOptions resolveOptions)
        {
            // Validation sits outside the timed delegate, so it is not part of the measured flow.
            CheckIfValid(resolveOptions, relativeFilePath);

            // The measurement is keyed by the "DependencyResolver" flow name, the relative file
            // path and the Carthage module type.
            return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(()
                    => Resolve(baseDirectory, relativeFilePath, resolveOptions), "DependencyResolver", relativeFilePath,
                ResolvingModuleType.Carthage.ToString(), false);
        }

        /// <summary>
        /// Same body as ResolveDependencies with a different parameter order; old or new tree
        /// output is decided by scan arguments, not by which entry point is called.
        /// </summary>
        public Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(ResolveOptions resolveOptions,
            string baseDirectory, string relativeFilePath)
        {
            CheckIfValid(resolveOptions, relativeFilePath);

            return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(()
                => Resolve(baseDirectory, relativeFilePath, resolveOptions), "DependencyResolver", relativeFilePath,
                ResolvingModuleType.Carthage.ToString(), false);
        }

        /// <summary>
        /// Options that are not Carthage options, or that carry FileShouldNotBeResolved, end early
        /// without touching the file; otherwise the full manifest path is built and the tree
        /// populated.
        /// </summary>
        private async Task<IEnumerable<DependencyResolutionResult>> Resolve(string baseDirectory,
            string relativeFilePath, ResolveOptions resolveOptions)
        {
            // A Cartfile with a Cartfile.resolved beside it is not parsed itself; it only reports
            // FileNotFound so the resolved file's entry supplies the tree.
            if (resolveOptions is not CarthageResolveOptions carthageResolveOption ||
                carthageResolveOption.FileShouldNotBeResolved)
            {
                // File and module type are set so the FileNotFound result is attributed to this
                // Cartfile.
                _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
                _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Carthage);
                _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FileNotFound);
                _logger.Debug($"{relativeFilePath} will be resolved with Cartfile.resolved");
                return EndDependencyResolution().ToArray();
            }

            (string? isolatedCarthageManifestFilePath, bool isPrivate) =
                GetCarthageManifests(carthageResolveOption, baseDirectory, relativeFilePath);
            // Errors inside population are caught there and turned into a FailedToResolve status,
            // so ending resolution below still runs and returns a result.
            await PopulateDependencyResolutionServiceTree(baseDirectory, relativeFilePath,
                (isolatedCarthageManifestFilePath, isPrivate));
            return EndDependencyResolution().ToArray();
        }

        /// <summary>
        /// Three preconditions: options must be CarthageResolveOptions, their dependency type must
        /// be CARTHAGE, and the relative path must not be blank.
        /// </summary>
        private static void CheckIfValid(ResolveOptions resolveOptions, string relativeFilePath)
        {
            Ensure.That(nameof(resolveOptions) + " is not " + nameof(CarthageResolveOptions),
                resolveOptions is CarthageResolveOptions);
            Ensure.That($"{resolveOptions.DependencyType} is not {nameof(DependencyType.CARTHAGE)}",
                resolveOptions.DependencyType == DependencyType.CARTHAGE);
            Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);
        }

        /// <summary>
        /// A blank path or a missing file yields an empty string instead of an exception, so the
        /// hierarchy builder receives empty content.
        /// </summary>
        private static Task<string> GetContentFromOptionalManifestFile(string? optionalPath)
        {
            if (!string.IsNullOrWhiteSpace(optionalPath) && File.Exists(optionalPath))
                return File.ReadAllTextAsync(optionalPath);
            return string.Empty.ToTask();
        }

        /// <summary>
        /// Reset must come first so data from an earlier file does not leak into this one's tree.
        /// </summary>
        private async Task PopulateDependencyResolutionServiceTree(string baseDirectory, string relativeFilePath,
            (string? isolatedCarthageManifestFilePath, bool isPrivate) manifests)
        {
            _dependencyResolutionService.ResetDependencyResolution();
            _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Carthage);
            _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);

            // Project directory is the base plus the manifest's folder: base "/repo" with
            // "ios/Cartfile" gives "/repo/ios"; a bare "Cartfile" has an empty folder, so the
            // result is "/repo".
            string pathProject =
                _fileSystem.Path.Combine(baseDirectory, _fileSystem.Path.GetDirectoryName(relativeFilePath) ?? string.Empty);

            (string? isolatedCarthageManifestFilePath, bool isPrivate) = manifests;
            // Any exception from reading or building is logged as a warning and recorded as
            // FailedToResolve with its message; it is not rethrown.
            try
            {
                string? carthageManifestFileContents =
                    await GetContentFromOptionalManifestFile(isolatedCarthageManifestFilePath);
                var carthage =
                    new CarthageProjectFilesContent(pathProject, carthageManifestFileContents, isPrivate);
                await _carthageHierarchyBuilder.HierarchyBuilder(_dependencyResolutionService, carthage);
                // FullResults is set only after the hierarchy builder completes without throwing.
                _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
            }
            catch (Exception ex)
            {
                _logger.Warning(ex.Message, ex);
                _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
                _dependencyResolutionService.SetMessage($"CarthageDependencyResolver failed - {ex.Message}");
            }
        }

        /// <summary>
        /// Returns the full manifest path and the private flag, which falls back to false when the
        /// options are not Carthage options.
        /// </summary>
        private (string? isolatedCarthageManifestFilePath, bool isPrivate) GetCarthageManifests(
            ResolveOptions resolveOptions,
            string baseDirectory, string relativeFilePath)
        {
            string filePath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
            var carthageResolveOptions = resolveOptions as CarthageResolveOptions;
            return (filePath, carthageResolveOptions?.IsPrivate ?? false)!;
        }

        /// <summary>
        /// ShouldUseNewTreeStructure chooses between the old-tree and new-tree end calls on the
        /// service.
        /// </summary>
        private DependencyResolutionResult EndDependencyResolution()
        {
            if (!_scanArguments.ShouldUseNewTreeStructure)
                return _dependencyResolutionService.EndDependencyResolutionOldTree();

            return _dependencyResolutionService.EndDependencyResolution();
        }
    }
}
