/*
 * Builds per-file SwiftPM options for every Package.swift and Package.resolved among the scanned
 * paths, then stores those manifests for the scan. For each file it looks for a Package.resolved
 * in the same folder to decide whether the resolver should run the SwiftPM command, read the lock
 * file, or skip the file. The whole pass is timed under the package manager's name.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreManifestFiles;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.SwiftPm;

public sealed class SwiftPmResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IScanArguments _scanArguments;
    private readonly IStoreManifestFiles _storeManifestFiles;

    public SwiftPmResolveOptionsAnalyzer(IFileSystem fileSystem, IExtendedLogger logger, IExecutionTimeCollector executionTimeCollector,
                                         IScanArgumentsProvider scanArgumentsProvider, IStoreManifestFiles storeManifestFiles)
    {
        _logger = logger;
        _fileSystem = fileSystem;
        _executionTimeCollector = executionTimeCollector;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _storeManifestFiles = storeManifestFiles;
    }

    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var metadata = new Dictionary<string, string> {{"PackageManager", ResolvingModuleType.SwiftPm.ToString()}};
        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(() => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory),
                                                                       "ResolveOptionsAnalyzerPM",
                                                                       metadata);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var dependencyResolutionConfiguration = new DependencyResolutionConfiguration();
        // A deferred query: it is enumerated once by the loop and again by Store below.
        var swiftPmFlavouredManifests = GetManifests(relativeFilePaths);

        foreach (var manifest in swiftPmFlavouredManifests)
        {
            // Each file is handled in its own try, so a failure only drops that file from the
            // configuration.
            try
            {
                var absoluteFilePath = _fileSystem.Path.Combine(baseDirectory, manifest);

                // Null when no Package.resolved sits beside the file; for a Package.swift it
                // points to the neighbouring lock file.
                var packageResolvedPath = GetSiblingFile(absoluteFilePath, "Package.resolved");

                var shouldExecuteCommand = true;
                var shouldBeIgnored = false;

                // Holds only for a Package.resolved file itself. Example: with dir/Package.swift
                // and dir/Package.resolved, Package.swift runs the command with the lock file
                // attached and Package.resolved is ignored; a lone dir/Package.resolved is read
                // directly without a command.
                if (absoluteFilePath == packageResolvedPath)
                {
                    shouldExecuteCommand = false;
                    shouldBeIgnored = PackageSwiftExists(absoluteFilePath);
                }

                var swiftPmResolveOptions = new SwiftPmResolveOptions(absoluteFilePath, packageResolvedPath, shouldBeIgnored, shouldExecuteCommand);

                // Keyed by the relative path, while the options hold the absolute one.
                dependencyResolutionConfiguration.FileResolveConfigurations.Add(manifest, swiftPmResolveOptions);
            }
            catch (Exception e)
            {
                _logger.Warning($"Fail to add {manifest} to resolution", e);
            }
        }

        // Stores every matched manifest, including ones whose options failed; an error here is not
        // caught.
        await _storeManifestFiles.Store(baseDirectory, _scanArguments.ScanId.ToString(), swiftPmFlavouredManifests);

        return dependencyResolutionConfiguration;
    }

    private IEnumerable<string> GetManifests(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths.Where(filePath => _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("Package.swift") ||
               _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("Package.resolved"));
    }

    private bool PackageSwiftExists(string manifestRelativePath)
    {
        return !string.IsNullOrWhiteSpace(GetSiblingFile(manifestRelativePath, "Package.swift"));
    }

    /// <summary>
    /// Full path of targetFile beside the manifest, or null when there is no folder part or the
    /// file is missing.
    /// </summary>
    private string? GetSiblingFile(string manifestFilePath, string targetFile)
    {
        var folderPath = _fileSystem.Path.GetDirectoryName(manifestFilePath);

        if (folderPath == null)
        {
            return null;
        }

        var packageSwiftFile = _fileSystem.Path.Combine(folderPath, targetFile);

        if (!_fileSystem.File.Exists(packageSwiftFile))
        {
            return null;
        }

        return packageSwiftFile;
    }
}
