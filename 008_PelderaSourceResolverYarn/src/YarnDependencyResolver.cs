/*
 * Resolves Yarn dependencies for one manifest file by driving a shared dependency-resolution
 * service. The service is reset, tagged with the file and Yarn, and starts in a not-available
 * status that later steps overwrite. Config files named in the options are read and their content
 * kept, so they can be cleaned or given proxy settings and then restored whatever the outcome. If
 * a yarn.lock sits beside the manifest and partial results are not requested, the lock is parsed
 * as it stands under an execution timer; otherwise the installation path runs. Parsing yields one
 * result for the root manifest and one more per workspace.
 */
using System.Collections.Concurrent;
using System.IO.Abstractions;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Yarn.DependencyProvider;
using Peldera.SourceResolver.Yarn.Services;

namespace Peldera.SourceResolver.Yarn;

public sealed partial class YarnDependencyResolver : IDependencyResolver
{
    private readonly IFileSystem _fileSystem;
    /// <summary>
    /// Read once from the provider in the constructor, so every call on this instance uses the same
    /// scan arguments.
    /// </summary>
    private readonly IScanArguments _scanArguments;
    private readonly IYarnFallbackService _yarnFallbackService;
    private readonly IYarnDependenciesProvider _yarnDependenciesProvider;
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IYarnConfig _yarnConfig;
    private readonly IWorkspaceManager _workspaceManager;
    private readonly IYarnLockStrategy _yarnLockStrategy;
    private readonly IExtendedLogger _logger;
    private readonly IYarnCommandExecutor _yarnCommandExecutor;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    /// <summary>
    /// Scan-wide token, also captured at construction, passed to every config file read and
    /// restore.
    /// </summary>
    private readonly CancellationToken _cancellationToken;

    public YarnDependencyResolver(IYarnDependenciesProvider yarnDependenciesProvider,
        IYarnCommandExecutor yarnCommandExecutor, IYarnFallbackService yarnFallbackService,
        IScanArgumentsProvider scanArgumentsProvider, IFileSystem fileSystem,
        IDependencyResolutionService dependencyResolutionService, IYarnConfig yarnConfig,
        IWorkspaceManager workspaceManager, IYarnLockStrategy yarnLockStrategy,
        IExtendedLogger logger, IExecutionTimeCollector executionTimeCollector,
        ICancellationTokenProvider cancellationTokenProvider)
    {
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _yarnFallbackService = yarnFallbackService;
        _yarnCommandExecutor = yarnCommandExecutor;
        _yarnDependenciesProvider = yarnDependenciesProvider;
        _fileSystem = fileSystem;
        _dependencyResolutionService = dependencyResolutionService;
        _yarnConfig = yarnConfig;
        _workspaceManager = workspaceManager;
        _yarnLockStrategy = yarnLockStrategy;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    /// <summary>
    /// Accepts only YarnResolveOptions; the Ensure.That guard comes before the cast, and the
    /// null-forgiving pass to Resolve depends on that check.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory,
        string relativeFilePath, ResolveOptions resolveOptions)
    {
        Ensure.That($"{nameof(resolveOptions)} is not {nameof(YarnResolveOptions)}",
            resolveOptions is YarnResolveOptions);
        var yarnResolveOptions = resolveOptions as YarnResolveOptions;
        return Resolve(yarnResolveOptions!, baseDirectory, relativeFilePath);
    }

    /// <summary>
    /// Same body as ResolveDependencies with the parameters reordered; old or new tree output is
    /// chosen later from the scan arguments, not by which entry point was called.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(
        ResolveOptions resolveOptions, string baseDirectory, string relativeFilePath)
    {
        Ensure.That($"{nameof(resolveOptions)} is not {nameof(YarnResolveOptions)}",
            resolveOptions is YarnResolveOptions);
        var yarnResolveOptions = resolveOptions as YarnResolveOptions;
        return Resolve(yarnResolveOptions!, baseDirectory, relativeFilePath);
    }

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(YarnResolveOptions yarnResolveOptions,
        string baseDirectory, string relativeFilePath)
    {
        Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
        Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);

        // Clears state left in the shared service by a previous file, since every step below
        // accumulates into it.
        _dependencyResolutionService.ResetDependencyResolution();

        var fullFilePath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Yarn);
        // Remains the status if Yarn turns out to be missing; the lock-parse and install paths
        // overwrite it.
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.YarnNotAvailable);

        // A null directory becomes an empty string, so the default .yarnrc path can still be
        // combined from it.
        var manifestFileLocation = _fileSystem.Path.GetDirectoryName(fullFilePath) ?? String.Empty;

        // Each call returns a config path plus its content before any change. An empty option
        // gives <manifest dir>/.yarnrc with empty content, so both tuples can name the same file.
        var (yarnrcFile, configFileOriginalContent) =
            await CollectYarnRcFile(manifestFileLocation, yarnResolveOptions.YarnRc);
        var (yarnRcYmlFile, ymlConfigOriginalContent) =
            await CollectYarnRcFile(manifestFileLocation, yarnResolveOptions.YarnRcYml);

        var configList = new List<string>() { yarnrcFile, yarnRcYmlFile };

        // The .yarnrc.yml entry goes first: without one it names the .yarnrc path with empty
        // content, which deletes the file until the .yarnrc entry writes it back.
        async Task RestoreConfigFiles()
        {
            await _fileSystem.RestoreContentAsync(yarnRcYmlFile, ymlConfigOriginalContent, _logger, _cancellationToken);
            await _fileSystem.RestoreContentAsync(yarnrcFile, configFileOriginalContent, _logger, _cancellationToken);
        }

        // In partial-results mode the configs are cleaned before anything runs; the contents
        // captured above are what RestoreConfigFiles writes back.
        if (_scanArguments.ShouldResolvePartialResults)
        {
            await _yarnConfig.CleanYarnConfig(configList);
        }

        // Returns early; config files cleaned above are restored before returning.
        if (!await _yarnCommandExecutor.IsInstalled())
        {
            const string message = "Yarn package manager is not installed";
            _logger.Error(message, null, null);
            await RestoreConfigFiles();
            return _scanArguments.ShouldUseNewTreeStructure
                ? _dependencyResolutionService.EndDependencyResolution(null!, null!).ToArray()
                : _dependencyResolutionService.EndDependencyResolutionOldTree(null!, null!).ToArray();
        }

        // Proxy settings are written into the same config files, and only once Yarn is known to be
        // installed.
        if (!_scanArguments.Proxies.IsNullOrEmpty())
        {
            await _yarnConfig.BuildProxies(configList);
        }

        IEnumerable<DependencyResolutionResult>? results = null;
        try
        {
            // The manifest's directory serves as the working directory for both the lock lookup
            // and the install.
            results = await ResolveDependencies(_dependencyResolutionService,
                _fileSystem.Path.GetDirectoryName(fullFilePath)!, fullFilePath, yarnResolveOptions.Workspaces);
        }
        catch (PackageManagerException packageManagerException)
        {
            // A package-manager failure carries its own status, which replaces the current one;
            // results stay null.
            packageManagerException.Log(_logger);
            _dependencyResolutionService.SetDependencyResolverStatus(packageManagerException.Status);
            _dependencyResolutionService.SetMessage("Yarn package manager failed - " +
                                                    packageManagerException.Message);
        }
        catch (Exception exception)
        {
            // Any other failure is logged as a warning and downgraded to PartialResults rather
            // than propagated.
            _logger.Warning($"Exception was thrown while trying to resolve file {relativeFilePath} " +
                            $"with Resolver {typeof(YarnDependencyResolver)}", exception, null);
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.PartialResults);
            _dependencyResolutionService.SetMessage("YarnDependencyResolver failed - " + exception.Message);
        }
        finally
        {
            // Runs after success and failure alike, so config edits are undone whether resolution
            // returned or threw.
            await RestoreConfigFiles();
        }

        // When an exception left results null, the service is ended with whatever it accumulated,
        // so callers still get one result carrying the status and message set above.
        return results ?? (_scanArguments.ShouldUseNewTreeStructure
            ? _dependencyResolutionService.EndDependencyResolution(null!, null!).ToArray()
            : _dependencyResolutionService.EndDependencyResolutionOldTree(null!, null!).ToArray());
    }

    /// <summary>
    /// Returns the config path and its original text. A given path is read; an empty one is
    /// replaced by &lt;manifest dir&gt;/.yarnrc without reading it, so its recorded content is
    /// empty.
    /// </summary>
    private async Task<(string, string)> CollectYarnRcFile(string manifestFileLocation, string yarnrcFile)
    {
        var yarnrc = String.Empty;
        if (yarnrcFile.IsNullOrEmpty())
        {
            yarnrcFile = _fileSystem.Path.Combine(manifestFileLocation, ".yarnrc");
        }
        else
        {
            yarnrc = await _fileSystem.ReadFileAsync(yarnrcFile, _logger, _cancellationToken);
        }

        return new ValueTuple<string, string>(yarnrcFile, yarnrc);
    }

    /// <summary>
    /// Chooses between parsing an existing lock and installing. Example: with /repo/yarn.lock
    /// present and partial results off, a timed lock parse gives FullResults; with partial results
    /// on, the install path runs even though the lock exists.
    /// </summary>
    private async Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(
        IDependencyResolutionService dependencyResolutionService, string workingDirectory, string yarnFilePath,
        IDictionary<string, string> workspaces)
    {
        var lockFilePath = _fileSystem.Path.Combine(workingDirectory, "yarn.lock");

        if (_fileSystem.File.Exists(lockFilePath) && !_scanArguments.ShouldResolvePartialResults)
        {
            dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
            var additionalKeyValues = new Dictionary<string, string>()
            {
                { "PackageManager", ResolvingModuleType.Yarn.ToString() }
            };
            // Timed under the DependencyResolver label, with the package manager tagged as Yarn.
            return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(
                () => ManageDependencies(dependencyResolutionService, workingDirectory, yarnFilePath, workspaces),
                "DependencyResolver", additionalKeyValues);
        }

        return await ResolveDependenciesWithInstallation(dependencyResolutionService, workspaces,
            workingDirectory, yarnFilePath, lockFilePath);
    }

    /// <summary>
    /// Reads lock data into the service, optionally records packages that failed to install, ends
    /// the root resolution, then builds one extra result per workspace. The root's failures are
    /// looked up under &lt;workingDirectory&gt;/package.json, and each workspace's under its
    /// workspace path.
    /// </summary>
    private async Task<IEnumerable<DependencyResolutionResult>> ManageDependencies(
        IDependencyResolutionService dependencyResolutionService, string workingDirectory, string yarnFilePath,
        IDictionary<string, string> workspaces,
        IDictionary<string, IEnumerable<MissingPackage>>? failedToInstall = null)
    {
        var yarnLock = _yarnLockStrategy.ParseFile(yarnFilePath);

        await _yarnDependenciesProvider.ParseYarnLockFile(dependencyResolutionService, workingDirectory, workspaces);
        
        if (failedToInstall != null)
        {
            var packageJsonFileLocation = _fileSystem.Path.Combine(workingDirectory, "package.json");
            AddPotentialPrivatePackage(dependencyResolutionService, failedToInstall, packageJsonFileLocation);
        }

        var dependencyResolutionResult = _scanArguments.ShouldUseNewTreeStructure
            ? dependencyResolutionService.EndDependencyResolution(null!, null!)
            : dependencyResolutionService.EndDependencyResolutionOldTree(null!, null!);

        // The root result comes first in the list; with an empty workspace map it is the only one.
        var results = new List<DependencyResolutionResult> { dependencyResolutionResult };
        foreach (var (path, workspaceLock) in workspaces)
        {
            IEnumerable<MissingPackage>? potentialPrivatePackages = null;
            if (failedToInstall != null)
            {
                potentialPrivatePackages =
                    AddPotentialPrivatePackage(dependencyResolutionService, failedToInstall, path);
            }
                
            // Each workspace result comes from the workspace manager, which is handed the parsed
            // lock, the workspace's lock entry and any failed packages found under its path (null
            // when none).
            results.Add(_workspaceManager.GetWorkspaceDependencies(dependencyResolutionService, yarnLock, path,
                workspaceLock, potentialPrivatePackages));
        }

        return results;
    }

    /// <summary>
    /// Looks up key in the failure map. On a hit the packages are recorded in the service, split
    /// into non-dev and dev lists, and the full list is returned; otherwise nothing is recorded and
    /// null is returned.
    /// </summary>
    private static IEnumerable<MissingPackage>? AddPotentialPrivatePackage(
        IDependencyResolutionService dependencyResolutionService,
        IDictionary<string, IEnumerable<MissingPackage>> failedToInstall,
        string key)
    {
        IEnumerable<MissingPackage>? potentialPrivatePackages = null;
        if (failedToInstall.TryGetValue(key, out var missingPackages))
        {
            dependencyResolutionService.AddPotentialPrivatePackage(missingPackages.Where(d => !d.IsDev),
                missingPackages.Where(d => d.IsDev));
            potentialPrivatePackages = missingPackages;
        }

        return potentialPrivatePackages;
    }

    private async Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesWithInstallationNormalFlow(
        IDependencyResolutionService dependencyResolutionService, IDictionary<string, string> workspaces,
        string workingDirectory, string yarnFilePath)
    {
        // Installs first and only then sets FullResults; if installation throws, the status is not
        // changed here and the exception reaches Resolve's handlers.
        await _yarnCommandExecutor.InstallYarnDependencies(workingDirectory, false);
        dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
        return await ManageDependencies(dependencyResolutionService, workingDirectory, yarnFilePath, workspaces);
    }

    /// <summary>
    /// Status becomes PartialResults even if some packages could not be installed; those are
    /// returned for private-package reporting.
    /// </summary>
    private async Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesWithInstallationFallbackFlow(
        IDependencyResolutionService dependencyResolutionService, IDictionary<string, string> workspaces,
        string workingDirectory, string yarnFilePath)
    {
        var packageManagerFile = _fileSystem.Path.Combine(workingDirectory, "package.json");
        // Returns packages that could not be installed, which ManageDependencies looks up by
        // manifest and workspace path.
        var failedToInstall =
            await _yarnFallbackService.ApplyFallbackSystem(workingDirectory, packageManagerFile, workspaces, false);
        dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.PartialResults);
        return await ManageDependencies(dependencyResolutionService, workingDirectory, yarnFilePath, workspaces,
            failedToInstall);
    }
}
