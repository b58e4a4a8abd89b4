/*
 * Builds the resolution configuration for a scan by giving every composer.json and composer.lock
 * path resolve options that name ComposerDependencyResolver. It then stores the same manifest
 * paths under the scan id. The whole run is timed under a Composer package-manager tag.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreManifestFiles;

namespace Peldera.SourceResolver.Composer
{
    public sealed class ComposerResolveOptionsAnalyzer : IResolveOptionsAnalyzer
    {
        private readonly IExtendedLogger _logger;
        private readonly IExecutionTimeCollector _executionTimeCollector;
        private readonly IScanArguments _scanArguments;
        private readonly IStoreManifestFiles _storeManifestFiles;
        private readonly IFileSystem _fileSystem;

        public ComposerResolveOptionsAnalyzer(
            IExtendedLogger logger,
            IExecutionTimeCollector executionTimeCollector,
            IScanArgumentsProvider scanArgumentsProvider,
            IStoreManifestFiles storeManifestFiles,
            IFileSystem fileSystem)
        {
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
            // This tag labels the timing metric with the package manager name.
            var logTags = new Dictionary<string, string>
            {
                { "PackageManager", ResolvingModuleType.Composer.ToString() }
            };

            return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(
                () => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory),
                "ResolveOptionsAnalyzerPM",
                logTags);
        }

        /// <summary>
        /// Adds one entry per manifest path, keyed by the relative path, and then stores the same
        /// filtered paths for this scan. The configuration is returned even if some entries could
        /// not be added.
        /// </summary>
        private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(
            IEnumerable<string> relativeFilePaths,
            string baseDirectory)
        {
            var resolveOptions = new DependencyResolutionConfiguration();
            // GetManifestFiles returns a deferred query. The foreach loop and the Store call each
            // enumerate it, so the filter runs once for each of them.
            var filesPathInOrder = GetManifestFiles(relativeFilePaths);
            foreach (var filePath in filesPathInOrder)
            {
                try
                {
                    _logger.Debug($"Found composer file: {filePath}");
                    // Lock files get the same options as composer.json. ComposerDependencyResolver
                    // later gives them ShouldNotBeResolved because it accepts only composer.json.
                    resolveOptions.FileResolveConfigurations.Add(
                        filePath,
                        new ResolveOptions(DependencyType.COMPOSER, nameof(ComposerDependencyResolver) ));
                }
                catch (Exception e)
                {
                    // An exception while adding one path is logged, and the loop goes on with the
                    // remaining paths.
                    _logger.Warning($"Fail to add {filePath} to resolution", e);
                }
            }

            // The stored list comes from the filter alone. A path whose entry failed to add is
            // still stored.
            await _storeManifestFiles.Store(baseDirectory, _scanArguments.ScanId.ToString(), filesPathInOrder);
            
            return resolveOptions;
        }

        /// <summary>
        /// The file-name test is case-insensitive and matches the one in
        /// ComposerExecutionEnvironmentAnalyzer.
        /// </summary>
        private IEnumerable<string> GetManifestFiles(IEnumerable<string> relativeFilePaths)
        {
            return relativeFilePaths.Where(filePath =>
                _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("composer.json") ||
                _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("composer.lock"));
        }
    }
}
