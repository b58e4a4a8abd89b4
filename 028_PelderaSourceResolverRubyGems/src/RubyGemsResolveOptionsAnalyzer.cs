/*
 * Builds the resolve configuration for a scan. Each Gemfile path maps to options holding the full
 * manifest path, the sibling lock path if one exists, and a flag. The Gemfiles, together with the
 * relative paths of the lock files found, are then stored under the scan id. The whole run is
 * timed with the package manager as a tag. A manifest that throws while its options are built is
 * logged and left out of the configuration, and the others go on.
 */
using Peldera.Infra;
using Peldera.SourceResolver.Infrastructure;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreManifestFiles;
using System.IO.Abstractions;
using Peldera.SourceResolver.Infrastructure.Utils;

namespace Peldera.SourceResolver.RubyGems;

public sealed class RubyGemsResolveOptionsAnalyzer(
    IFileSystem fileSystem,
    IExtendedLogger logger,
    IExecutionTimeCollector executionTimeCollector,
    IScanArgumentsProvider scanArgumentsProvider,
    IStoreManifestFiles storeManifestFiles) : IResolveOptionsAnalyzer
{
    private readonly IFileSystem _fileSystem = fileSystem;
    private readonly IExtendedLogger _logger = logger;
    private readonly IExecutionTimeCollector _executionTimeCollector = executionTimeCollector;
    private readonly IScanArguments _scanArguments = scanArgumentsProvider.GetScanArguments();
    private readonly IStoreManifestFiles _storeManifestFiles = storeManifestFiles;

    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        // This tag is the only one attached to the timing measurement.
        var tags = new Dictionary<string, string>
        {
            { "PackageManager", ResolvingModuleType.RubyGems.ToString() }
        };

        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(
            () => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory),
            "ResolveOptionsAnalyzerPM",
            tags);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var result = new DependencyResolutionConfiguration();
        var lockFilePaths = new List<string>();
        // The query is deferred. It runs once in the loop and again when concatenated and stored
        // below, so the input sequence is walked twice.
        var manifests = GetManifests(relativeFilePaths);

        foreach (var relativeFilePath in manifests)
        {
            try
            {
                var fullManifestPath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
                // Null unless a Gemfile.lock exists in the manifest's directory.
                var lockFilePath = GetLockFilePath(fullManifestPath);

                if (lockFilePath.IsNullOrEmpty() == false)
                {
                    // Stored relative to the base directory. For example, base "/repo" with
                    // "/repo/app/Gemfile.lock" gives "app/Gemfile.lock".
                    lockFilePaths.Add(_fileSystem.Path.GetRelativePath(baseDirectory, lockFilePath));
                }

                // Compares the two full paths as plain strings. The result becomes
                // ManifestFileShouldNotBeResolved on the options.
                var shouldNotResolveManifest = fullManifestPath == lockFilePath;

                RubyGemsResolveOptions rubyGemsResolveOptions = new(fullManifestPath, lockFilePath, shouldNotResolveManifest);
                // Keyed by the relative manifest path as given, while the options hold the full
                // path.
                result.FileResolveConfigurations.Add(relativeFilePath, rubyGemsResolveOptions);
            }
            catch (Exception ex)
            {
                _logger.Warning($"Fail to add {relativeFilePath} to resolution", ex);
            }
        }

        // Lock files are appended after all manifests, and only lock files that exist.
        manifests = manifests.Concat(lockFilePaths);

        // Files are stored under the scan id converted to a string.
        await _storeManifestFiles.Store(baseDirectory, _scanArguments.ScanId.ToString(), manifests);

        return result;
    }

    private IEnumerable<string> GetManifests(IEnumerable<string> relativeFilePaths)
    {
        return from filePath in relativeFilePaths
               where _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("Gemfile")
               select filePath;
    }

    /// <summary>
    /// Returns the sibling Gemfile.lock path only when that file exists, otherwise null.
    /// </summary>
    private string? GetLockFilePath(string manifestFilePath)
    {
        var directory = _fileSystem.Path.GetDirectoryName(manifestFilePath) ?? string.Empty;
        var lockFile = _fileSystem.Path.Combine(directory, "Gemfile.lock");

        if (!_fileSystem.File.Exists(lockFile))
        {
            return null;
        }

        return lockFile;
    }
}
