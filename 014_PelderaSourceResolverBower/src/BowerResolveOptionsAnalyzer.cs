/*
 * Builds per-manifest Bower resolve options, timed under a package-manager metric. For each
 * bower.json among the given paths, it looks for a .bowerrc file in the manifest's directory, then
 * walks up toward the base directory. It records a BowerResolveOptions keyed by the manifest's
 * relative path, holding the absolute config path or an empty string. A failure on one manifest is
 * logged and that manifest is skipped. Afterwards the manifests and every config file found, made
 * relative to the base directory, are handed to the manifest store under the scan ID.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreManifestFiles;

namespace Peldera.SourceResolver.Bower;

[SuppressMessage("Sonar", "S3626:Jump statements should not be redundant",
    Justification = "This jump statement improves code readability")]
public sealed class BowerResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly IScanArguments _scanArguments;
    private readonly IStoreManifestFiles _storeManifestFiles;
    private readonly IExecutionTimeCollector _executionTimeCollector;

    public BowerResolveOptionsAnalyzer(
        IFileSystem fileSystem,
        IExtendedLogger logger,
        IStoreManifestFiles storeManifestFiles,
        IScanArgumentsProvider scanArgumentsProvider,
        IExecutionTimeCollector executionTimeCollector)
    {
        _logger = logger;
        _fileSystem = fileSystem;
        _storeManifestFiles = storeManifestFiles;
        _executionTimeCollector = executionTimeCollector;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths,
        string baseDirectory)
    {
        var telemetry = new Dictionary<string, string>
                { { "PackageManager", ResolvingModuleType.Bower.ToString() } };

        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(() => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory), "ResolveOptionsAnalyzerPM", telemetry);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(
        IEnumerable<string> relativeFilePaths,
        string baseDirectory)
    {
        var configuration = new DependencyResolutionConfiguration();
        var configFilesRelativePaths = new List<string>();
        // The filter is lazy and runs again when the list is concatenated at the end.
        var packageJsonFiles = GetManifestFiles(relativeFilePaths);
        foreach (var filePath in packageJsonFiles)
        {
            try
            {
                var manifestFileDir = _fileSystem.Path.GetDirectoryName(_fileSystem.Path.Combine(baseDirectory, filePath));
                _logger.Debug("Found bower manifest: " + filePath);

                // Returns an absolute .bowerrc path, or an empty string when none exists up to the
                // base directory.
                var configFile = GetConfigFile(manifestFileDir!, baseDirectory);
                if (!configFile.IsNullOrEmpty())
                {
                    // Stored relative to the base. For example, base "/repo" and config
                    // "/repo/web/.bowerrc" give "web/.bowerrc".
                    configFilesRelativePaths.Add(_fileSystem.Path.GetRelativePath(baseDirectory, configFile));
                }

                configuration.FileResolveConfigurations.Add(filePath, new BowerResolveOptions(configFile));
            }
            catch (Exception e)
            {
                // The failing manifest gets no options, but it is still passed to the store below,
                // because that list comes from the filter, not from the configuration.
                _logger.Warning("Fail to add " + filePath + " to resolution", e);
            }
        }

        // A .bowerrc shared by several manifests is added once for each manifest that found it.
        var filesRelatedToManifest = packageJsonFiles.Concat(configFilesRelativePaths);
        await _storeManifestFiles.Store(baseDirectory, _scanArguments.ScanId.ToString(), filesRelatedToManifest,
            null);
        return configuration;
    }

    private IEnumerable<string> GetManifestFiles(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths.Where(filePath =>
            _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("bower.json"));
    }

    private string GetConfigFile(string manifestFileDir, string baseDirectory)
    {
        // The manifest's own directory is checked first; the upward walk is used only when nothing
        // is found there.
        var configFile = GetConfigFileFromSameDirectory(manifestFileDir);
        if (string.IsNullOrEmpty(configFile))
        {
            configFile = GetConfigFileUpwardsDirectoryTree(manifestFileDir, baseDirectory);
        }

        return configFile;
    }

    private string GetConfigFileFromSameDirectory(string manifestFileDir)
    {
        var configFile =  _fileSystem.Path.Combine(manifestFileDir, ".bowerrc");
        if (!_fileSystem.File.Exists(configFile))
        {
            return string.Empty;
        }

        _logger.Debug("Found bower config: " + configFile);
        return configFile;
    }

    /// <summary>
    /// Walks from the manifest directory up to the base directory. For base "/repo" and directory
    /// "/repo/a/b", it checks /repo/a/b, /repo/a, and /repo, then stops. A directory outside the
    /// base climbs to the filesystem root, where GetDirectoryName yields null. The empty check at
    /// the top of the loop then ends the walk.
    /// </summary>
    private string GetConfigFileUpwardsDirectoryTree(string manifestFileDir, string baseDirectory)
    {
        Ensure.NotNullOrEmpty(nameof(baseDirectory), baseDirectory);

        do
        {
            if (string.IsNullOrEmpty(manifestFileDir))
            {
                return string.Empty;
            }

            var configFile =  _fileSystem.Path.Combine(manifestFileDir, ".bowerrc");
            if (_fileSystem.File.Exists(configFile))
            {
                _logger.Debug("Found bower config: " + configFile);
                return configFile;
            }

            // Compared ignoring trailing separators and letter case, so the walk stops at
            // baseDirectory however it was written.
            if (string.Equals(
                    baseDirectory.TrimEnd(_fileSystem.Path.DirectorySeparatorChar, _fileSystem.Path.AltDirectorySeparatorChar),
                    manifestFileDir.TrimEnd(_fileSystem.Path.DirectorySeparatorChar, _fileSystem.Path.AltDirectorySeparatorChar),
                    StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }

            // The trailing separator is trimmed first. Otherwise GetDirectoryName("/repo/a/")
            // would return "/repo/a" and the loop would never move up.
            manifestFileDir = _fileSystem.Path.GetDirectoryName(manifestFileDir.TrimEnd(_fileSystem.Path.DirectorySeparatorChar))!;
        } while (true);
    }
}
