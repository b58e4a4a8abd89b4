/*
 * Builds the Yarn resolution configuration for a scan. Every given yarn.lock that has a
 * package.json beside it is taken, shortest path first. For each one, the root manifest's
 * workspaces are collected and .yarnrc and .yarnrc.yml are located. A YarnResolveOptions is then
 * registered under the lock path, and the workspace manifests are added to the ignore list.
 * Lockfiles inside a collected workspace directory are removed from the queue, so they are not
 * handled as separate projects. The lockfiles and config files used are stored as manifest files
 * for the scan ID, and the whole run is timed under a Yarn label.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreManifestFiles;
using Peldera.SourceResolver.Yarn.Services;

namespace Peldera.SourceResolver.Yarn;

public sealed class YarnResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private readonly IWorkspacesCollector _workspacesCollector;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IScanArguments _scanArguments;
    private readonly IStoreManifestFiles _storeManifestFiles;
    private readonly CancellationToken _cancellationToken;

    public YarnResolveOptionsAnalyzer(
        IWorkspacesCollector workspacesCollector,
        IFileSystem fileSystem,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider,
        IStoreManifestFiles storeManifestFiles,
        ICancellationTokenProvider cancellationTokenProvider)
    {
        _workspacesCollector = workspacesCollector;
        _fileSystem = fileSystem;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _storeManifestFiles = storeManifestFiles;
        // The token is fetched once and used when reading each root package.json.
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var additionalData = new Dictionary<string, string> { { "PackageManager", ResolvingModuleType.Yarn.ToString() } };

        // The actual work runs inside the timing collector, tagged with the Yarn package manager
        // name.
        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(
            () => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory),
            "ResolveOptionsAnalyzerPM",
            additionalData);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var resolutionOptions = new DependencyResolutionConfiguration();
        var manifestFilesRelativePaths = new List<string>();

        // Ordering by length puts a lock before any lock in a deeper directory beneath it.
        // Example: "yarn.lock" (9 characters) comes before "packages/a/yarn.lock" (20), so the
        // root can prune the nested one before it is reached.
        var yarnLocks = relativeFilePaths
            .Where(s => ValidYarnLock(baseDirectory, s))
            .OrderBy(p => p.Length)
            .ToList();

        // The loop ends because the finally block always removes the lock taken from the front.
        while (yarnLocks.Any())
        {
            var yarnLock = yarnLocks.First();
            // The lock is recorded for storage before the try, so it is stored even if its
            // processing fails.
            manifestFilesRelativePaths.Add(yarnLock);

            // Declared outside the try so that the finally block can prune with it. If an
            // exception occurs before collection finishes, it stays empty and no nested locks are
            // removed.
            var workspaces = new Dictionary<string, string>();
            try
            {
                // A root-level "yarn.lock" has an empty directory name, so workingDirectory is
                // baseDirectory itself.
                var currentPath = _fileSystem.Path.GetDirectoryName(yarnLock) ?? string.Empty;
                var workingDirectory = _fileSystem.Path.Combine(baseDirectory, currentPath);
                var originalProjectPath = _fileSystem.Path.Combine(workingDirectory, "package.json");
                var originalFileContent = await _fileSystem.ReadFileAsync(originalProjectPath, _logger, _cancellationToken);

                workspaces = _workspacesCollector.CollectWorkspacesFiles(workingDirectory, currentPath, originalFileContent) ?? new Dictionary<string, string>();

                // Each result is a full path or an empty string; only found files are added to the
                // stored manifests, relative to baseDirectory.
                var yarnrc = GetYarnrcFile(baseDirectory, workingDirectory, ".yarnrc");
                var yarnrcYml = GetYarnrcFile(baseDirectory, workingDirectory, ".yarnrc.yml");

                if (!yarnrc.IsNullOrEmpty())
                {
                    manifestFilesRelativePaths.Add(_fileSystem.Path.GetRelativePath(baseDirectory, yarnrc));
                }

                if (!yarnrcYml.IsNullOrEmpty())
                {
                    manifestFilesRelativePaths.Add(_fileSystem.Path.GetRelativePath(baseDirectory, yarnrcYml));
                }

                var yarnResolveOptions = new YarnResolveOptions(workspaces, yarnrc, yarnrcYml);

                // Workspace keys are relative to baseDirectory, for example
                // "packages/a/package.json".
                resolutionOptions.IgnoreFiles.AddRange(workspaces.Keys);
                resolutionOptions.FileResolveConfigurations.Add(yarnLock, yarnResolveOptions);
            }
            catch (Exception ex)
            {
                _logger.Warning($"Fail to add {yarnLock} to resolution", ex);
            }
            finally
            {
                yarnLocks.Remove(yarnLock);

                foreach (var (workspace, _) in workspaces)
                {
                    var workspacePath = _fileSystem.Path.GetDirectoryName(workspace) ?? string.Empty;
                    var workspaceYarnLock = _fileSystem.Path.Combine(workspacePath, "yarn.lock");
                    // Example: key "packages/a/package.json" gives "packages/a/yarn.lock". The
                    // comparison is exact and case-sensitive, so it only removes queue entries
                    // spelled with the same separators.
                    yarnLocks.RemoveAll(s => workspaceYarnLock.Equals(s));
                }
            }
        }

        // Runs once after the loop, including locks whose processing failed.
        await _storeManifestFiles.Store(baseDirectory, _scanArguments.ScanId.ToString(), manifestFilesRelativePaths);

        return resolutionOptions;
    }

    private bool ValidYarnLock(string baseDirectory, string path)
    {
        if (_fileSystem.Path.GetFileName(path).EqualsIgnoreCase("yarn.lock"))
        {
            // A lock counts only if a package.json exists in the same directory, resolved against
            // baseDirectory.
            return _fileSystem.File.Exists(_fileSystem.Path.Combine(baseDirectory, _fileSystem.Path.GetDirectoryName(path) ?? string.Empty, "package.json"));
        }

        return false;
    }

    private string GetYarnrcFile(string baseDirectory, string manifestFileLocation, string configFile)
    {
        // A config file in baseDirectory takes precedence. Only when it is absent is the copy next
        // to the manifest used. If both exist, the base one is returned.
        var path = _fileSystem.Path.Combine(baseDirectory, configFile);

        if (_fileSystem.File.Exists(path))
        {
            return path;
        }

        var packageJsonLocation = _fileSystem.Path.Combine(manifestFileLocation, configFile);
        if (!_fileSystem.File.Exists(packageJsonLocation))
        {
            return string.Empty;
        }

        return packageJsonLocation;
    }
}
