/*
 * Builds the per-file Carthage resolve options for a scan, timed as a package-manager metric.
 * Input paths are filtered to files named Cartfile. For each one, the folder is checked for
 * Cartfile.resolved and Cartfile.private, and an options entry keyed by relative path is added for
 * each file found. A Cartfile with a resolved sibling is flagged so the resolver skips it and uses
 * the resolved file's entry; private files get IsPrivate true. A failure while handling one
 * Cartfile is logged, and the loop moves to the next. The relative paths of all added entries are
 * then stored under the scan id.
 */
using Peldera.Logging.Abstractions.Interfaces;
using System.IO.Abstractions;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreManifestFiles;
using Peldera.Infra;

namespace Peldera.SourceResolver.Carthage
{
    public sealed class CarthageResolveOptionsAnalyzer : IResolveOptionsAnalyzer
    {
        private readonly IFileSystem _fileSystem;
        private readonly IExtendedLogger _logger;
        private readonly IExecutionTimeCollector _executionTimeCollector;
        private readonly IScanArguments _scanArguments;
        private readonly IStoreManifestFiles _storeManifestFiles;

        public CarthageResolveOptionsAnalyzer(
            IFileSystem fileSystem,
            IExtendedLogger logger,
            IExecutionTimeCollector executionTimeCollector,
            IScanArgumentsProvider scanArgumentsProvider,
            IStoreManifestFiles storeManifestFiles)
        {
            _fileSystem = fileSystem;
            _logger = logger;
            _executionTimeCollector = executionTimeCollector;
            _scanArguments = scanArgumentsProvider.GetScanArguments();
            _storeManifestFiles = storeManifestFiles;
        }

        /// <summary>
        /// The measurement is tagged PackageManager=Carthage under the "ResolveOptionsAnalyzerPM"
        /// name.
        /// </summary>
        public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
        {
            var analyzerTags = new Dictionary<string, string?>
            {
                { "PackageManager", ResolvingModuleType.Carthage.ToString()}
            };

            return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(()
                    => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory), "ResolveOptionsAnalyzerPM",
                analyzerTags);
        }

        private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(
            IEnumerable<string> relativeFilePaths,
            string baseDirectory)
        {
            var dependenciesResolutionConfiguration = new DependencyResolutionConfiguration();
            var manifestFilesStored = new List<string>();
            IEnumerable<string> manifestFilePaths = GetManifestFiles(relativeFilePaths);

            foreach (string manifestFilePath in manifestFilePaths)
            {
                _logger.Debug($"Found Cartfile: {manifestFilePath}");

                try
                {
                    // The full path is used only to look up sibling files; dictionary keys stay
                    // relative to baseDirectory.
                    string manifestFileFullPath = _fileSystem.Path.Combine(baseDirectory, manifestFilePath);

                    string privateManifestFilePath = GetPrivateManifestFile(manifestFileFullPath);

                    string resolvedManifestFile = GetResolvedManifestFile(manifestFileFullPath);
                    bool resolvedManifestFileExist = !string.IsNullOrWhiteSpace(resolvedManifestFile);

                    if (resolvedManifestFileExist)
                    {
                        // The resolved file is turned back into a relative path so its key matches
                        // the paths the resolver later gets: "/repo/ios/Cartfile.resolved" under
                        // "/repo" becomes "ios/Cartfile.resolved".
                        string resolvedManifestFilePath = _fileSystem.Path.GetRelativePath(baseDirectory, resolvedManifestFile);
                        // The resolved file is added before the Cartfile, not private and not
                        // skipped, so it supplies the tree for this folder.
                        dependenciesResolutionConfiguration.FileResolveConfigurations.Add(resolvedManifestFilePath, new CarthageResolveOptions(resolvedManifestFilePath, false));
                        manifestFilesStored.Add(resolvedManifestFilePath);
                    }

                    // The Cartfile itself is always added, and its skip flag equals whether a
                    // resolved sibling was found.
                    dependenciesResolutionConfiguration.FileResolveConfigurations.Add(manifestFilePath, new CarthageResolveOptions(manifestFilePath, false, resolvedManifestFileExist));
                    manifestFilesStored.Add(manifestFilePath);

                    // A blank path from GetPrivateManifestFile means no private file exists.
                    if (!string.IsNullOrWhiteSpace(privateManifestFilePath))
                    {
                        string privateRelativePath = _fileSystem.Path.GetRelativePath(baseDirectory, privateManifestFilePath);
                        dependenciesResolutionConfiguration.FileResolveConfigurations.Add(privateRelativePath, new CarthageResolveOptions(privateRelativePath, true));
                        manifestFilesStored.Add(privateRelativePath);
                    }
                }
                catch (Exception e)
                {
                    // Entries added for this Cartfile before the exception stay in the
                    // configuration; later steps for it are skipped.
                    _logger.Warning($"Fail to add {manifestFilePath} to resolution",e);
                }
            }

            // Store runs even when no entries were added, and receives paths in the order they
            // were added.
            await _storeManifestFiles.Store(baseDirectory, _scanArguments.ScanId.ToString(),
                manifestFilesStored);

            return dependenciesResolutionConfiguration;
        }

        /// <summary>
        /// Only file names equal to "Cartfile" under EqualsIgnoreCase pass, so Cartfile.resolved
        /// and Cartfile.private paths in the input are found only through the sibling lookups.
        /// </summary>
        private IEnumerable<string> GetManifestFiles(IEnumerable<string> relativeFilePaths)
        {
            return relativeFilePaths.Where(filePath => _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase(
                "Cartfile"));
        }
        
        /// <summary>
        /// Returns an empty string when the path has no folder or no Cartfile.private exists there;
        /// callers treat blank as absent.
        /// </summary>
        private string GetPrivateManifestFile(string manifestFileFullPath)
        {
            string? directory = _fileSystem.Path.GetDirectoryName(manifestFileFullPath);
            if (string.IsNullOrEmpty(directory)) return string.Empty;

            string privateManifestFile = _fileSystem.Path.Combine(directory, "Cartfile.private");
            if (!_fileSystem.File.Exists(privateManifestFile)) return string.Empty;

            _logger.Debug($"Found Cartfile.private: {privateManifestFile}");
            return privateManifestFile;
        }
        
        /// <summary>
        /// Same rule as the private lookup, for Cartfile.resolved: empty string when there is no
        /// folder or no file.
        /// </summary>
        private string GetResolvedManifestFile(string manifestFileFullPath)
        {
            string? directory = _fileSystem.Path.GetDirectoryName(manifestFileFullPath);
            if (string.IsNullOrEmpty(directory)) return string.Empty;

            string resolvedManifestFile = _fileSystem.Path.Combine(directory, "Cartfile.resolved");
            if (!_fileSystem.File.Exists(resolvedManifestFile)) return string.Empty;

            _logger.Debug($"Found Cartfile.resolved: {resolvedManifestFile}");
            return resolvedManifestFile;
        }
    }
}
