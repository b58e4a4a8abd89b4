/*
 * Resolves the npm dependency tree of a package.json manifest and reports it through a shared
 * resolution service that collects status, message and dependencies. Resolve resets that service,
 * checks that the file belongs to npm and that npm is installed, and may rewrite the .npmrc beside
 * the manifest: it drops lines with unresolvable environment variables or unreachable registries
 * and injects proxy settings. It then runs the main npm service to get a lock file or a lerna
 * bootstrap, lists the tree and flattens it into name:version entries linked parent to child.
 * After a real failure, when partial results are allowed, the same steps rerun with a fallback npm
 * service and the manifest's packages are recorded as potential private packages. The .npmrc is
 * then written back to its original content, and the results are returned in the old or new tree
 * shape chosen by the scan arguments.
 */
#nullable enable
namespace Peldera.SourceResolver.Npm;

using System.Text.RegularExpressions;
using Autofac.Features.Indexed;
using Infrastructure.FileSystem;
using Infrastructure.HttpRequests;
using Infrastructure.MetricsCollectors;
using Infrastructure.ScanArgumentsConfiguration;
using Infrastructure.ScanConfiguration;
using Logging.Abstractions.Interfaces;
using Models;
using Newtonsoft.Json;
using PackageManagersDomain;
using PackageManagersDomain.DependencyResolution;
using PackageManagersDomain.Exceptions;
using PackageManagersDomain.Extensions;
using PackageManagersDomain.Models;
using PackageManagersDomain.Models.DependenciesScan;
using PackageManagersDomain.Models.PackageJson;
using PackageManagersDomain.NewTreeBuilder;
using PackageManagersDomain.ProxyBuilder;
using Services;
using System.IO.Abstractions;
using Infra;

public sealed class NpmDependencyResolver : IDependencyResolver
{
    private readonly Regex _scopedRegistriesRegex =
        new (@"\bregistry\s*=(?<url>.*)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly INpmService _npmPartialResultsFallbackService;
    private readonly ILernaCommandExecutor _lernaCommandExecutor;
    private readonly INpmCommandExecutor _npmCommandExecutor;
    private readonly CancellationToken _cancellationToken;
    private readonly IScanArguments _scanArguments;
    private readonly IProxyBuilder _proxyBuilder;
    private readonly INpmService _npmService;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    /// <summary>
    /// Two INpmService implementations are taken from the keyed index: one for the main run and one
    /// for the partial-result fallback. The scan arguments and the cancellation token are read once
    /// here and reused for every manifest this instance resolves.
    /// </summary>
    public NpmDependencyResolver(
        IIndex<string, INpmService> npmServices,
        IScanArgumentsProvider scanArgumentsProvider,
        INpmCommandExecutor npmCommandExecutor,
        ILernaCommandExecutor lernaCommandExecutor,
        IDependencyResolutionService dependencyResolutionService,
        IFileSystem fileSystem,
        IProxyBuilder proxyBuilder,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        ICancellationTokenProvider cancellationTokenProvider)
    {
        _npmPartialResultsFallbackService = npmServices["NpmPartialResultFallbackService"];
        _dependencyResolutionService = dependencyResolutionService;
        _scanArguments = scanArgumentsProvider.GetScanArguments();

        _npmService = npmServices["NpmService"];
        _npmCommandExecutor = npmCommandExecutor;
        _lernaCommandExecutor = lernaCommandExecutor;
        _proxyBuilder = proxyBuilder;
        _fileSystem = fileSystem;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    /// <summary>
    /// Has the same behaviour as ResolveDependenciesNewTree, and only the parameter order differs.
    /// The tree shape of the result is decided later by ShouldUseNewTreeStructure, not by which
    /// entry point was called.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(
        string baseDirectory,
        string relativeFilePath,
        ResolveOptions resolveOptions)
    {
        return this.Resolve(resolveOptions, baseDirectory, relativeFilePath);
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(
        ResolveOptions resolveOptions,
        string baseDirectory,
        string relativeFilePath)
    {
        return this.Resolve(resolveOptions, baseDirectory, relativeFilePath);
    }

    /// <summary>
    /// Resolves and returns all dependencies of the given package manager file.
    /// </summary>
    /// <param name="resolveOptions">Resolve options of which the most important is to understand the root directory
    /// for the module.</param>
    /// <param name="baseDirectory">The base directory of the repository.</param>
    /// <param name="relativeFilePath">The relative path of the resolved file (i.e. package.json).</param>
    /// <returns>The dependency resolution results.</returns>
    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(
        ResolveOptions resolveOptions,
        string baseDirectory,
        string relativeFilePath)
    {
        // The resolution service keeps state across calls, so it is reset and tagged with this
        // manifest before any early return. Without this, an early ShouldNotBeResolved result
        // would carry data from the previous manifest.
        this._dependencyResolutionService.ResetDependencyResolution();
        this._dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        this._dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Npm);

        // Any options object that is not NpmResolveOptions ends resolution at once with
        // ShouldNotBeResolved and an empty result.
        if (resolveOptions is not NpmResolveOptions npmResolveOptions)
        {
            this._logger.PackageManagerShouldNotResolve(ResolvingModuleType.Npm.ToString(), relativeFilePath);
            this._dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.ShouldNotBeResolved);
            return this.EndDependencyResolution();
        }

        // FullResults here only means "ready to resolve". Any other value, such as
        // ShouldNotBeResolved or NpmNotAvailable, becomes the final status.
        DependencyResolverStatus preRequisitesStatus = await this.CheckPreRequisitesStatus(baseDirectory, relativeFilePath);
        if (preRequisitesStatus != DependencyResolverStatus.FullResults)
        {
            this._dependencyResolutionService.SetDependencyResolverStatus(preRequisitesStatus);
            return this.EndDependencyResolution();
        }

        // The .npmrc that gets edited is the one in the manifest's own folder. For a manifest at
        // "apps/web/package.json", it is "<base>/apps/web/.npmrc".
        string manifestFileLocation = _fileSystem.Path.GetDirectoryName(_fileSystem.Path.Combine(baseDirectory, relativeFilePath)) ?? string.Empty;
        var configFile = _fileSystem.Path.Combine(manifestFileLocation, ".npmrc");
        // The original content is captured before any edit, so the finally block below can put the
        // file back after the cleanup and proxy steps change it.
        var configFileOriginalContent = await _fileSystem.ReadFileAsync(configFile, _logger, _cancellationToken);

        // Cleanup only runs in partial-results mode and only when an .npmrc already exists.
        // Environment-variable lines are removed first, then registry lines that can't be reached.
        if (_scanArguments.ShouldResolvePartialResults && _fileSystem.File.Exists(configFile))
        {
            await this.CleanEnvVarsIfNonExisting(manifestFileLocation, configFile);
            await this.CleanScopedRegistriesIfUnreachable(configFile);
        }

        // Proxy lines are added after the cleanup, so the cleanup steps never inspect or remove
        // them.
        if (!_scanArguments.Proxies.IsNullOrEmpty())
        {
            await this.BuildProxies(configFile);
        }

        await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
            () => this.TryResolveDependencies(
                this._npmService,
                baseDirectory,
                relativeFilePath,
                npmResolveOptions),
            "DependencyResolver",
            relativeFilePath,
            ResolvingModuleType.Npm.ToString());

        DependencyResolverStatus status = this._dependencyResolutionService.GetDependencyResolverStatus();
        // Fallback is only worth trying for real failures. ShouldNotBeResolved means the file should not
        // be resolved, a proxy auth failure would fail again, and PartialResults already holds
        // usable data.
        var isFallbackRequired = status != DependencyResolverStatus.FullResults &&
                                 status != DependencyResolverStatus.ShouldNotBeResolved &&
                                 status != DependencyResolverStatus.HttpRequestFailed &&
                                 status != DependencyResolverStatus.PartialResults;

        // The finally block also runs when the fallback throws, so the edited .npmrc is still
        // written back in that case.
        try
        {
            if (_scanArguments.ShouldResolvePartialResults && isFallbackRequired)
            {
                await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
                    () => this.TryFallback(npmResolveOptions, baseDirectory, relativeFilePath),
                    "DependencyResolver",
                    relativeFilePath,
                    ResolvingModuleType.Npm.ToString(),
                    true);
            }
        }
        finally
        {
            // The file is restored only when one of the editing flows could have run:
            // partial-results cleanup or proxy injection.
            if (_fileSystem.File.Exists(configFile) && (_scanArguments.ShouldResolvePartialResults || !_scanArguments.Proxies.IsNullOrEmpty()))
            {
                await _fileSystem.RestoreContentAsync(configFile, configFileOriginalContent, _logger, _cancellationToken);
            }
        }

        return this.EndDependencyResolution();
    }

    /// <summary>
    /// Reruns resolution with the partial-result service and records manifest-declared packages as
    /// potential private packages. Any outcome that produced dependencies is reported as
    /// PartialResults, never FullResults, because a fallback ran.
    /// </summary>
    private async Task<bool> TryFallback(NpmResolveOptions npmResolveOptions, string baseDirectory, string relativeFilePath)
    {
        // The fallback reuses the same resolution path as the main run, with the fallback service.
        // TryResolveDependencies first resets the status to FullResults, so the earlier failure
        // status is replaced by the fallback's own outcome.
        this._logger.PackageManagerFallback(ResolvingModuleType.Npm.ToString(), relativeFilePath);
        await this.TryResolveDependencies(this._npmPartialResultsFallbackService, baseDirectory, relativeFilePath, npmResolveOptions);
        await this.CreatePotentialPrivatePackages(baseDirectory, relativeFilePath);

        // If the fallback fully succeeds, or leaves any dependencies behind, the result becomes
        // PartialResults. Otherwise the fallback's failure status, such as FailedToResolve, stays.
        // The method always returns true.
        bool hasResolvedDependencies = this._dependencyResolutionService.GetDependencyResolverStatus() == DependencyResolverStatus.FullResults ||
                                       this._dependencyResolutionService.HasDependencies();

        this._dependencyResolutionService.SetDependencyResolverStatus(hasResolvedDependencies
            ? DependencyResolverStatus.PartialResults
            : this._dependencyResolutionService.GetDependencyResolverStatus());

        return true;
    }

    private async Task CreatePotentialPrivatePackages(string baseDirectory, string relativeFilePath)
    {
        // The raw manifest is read again, so the declared packages are recorded even when no tree
        // could be built. Blank or missing content records nothing.
        var packageJsonContent = await _fileSystem.ReadFileAsync(
            _fileSystem.Path.Combine(baseDirectory, relativeFilePath),
            _logger,
            _cancellationToken);

        if (string.IsNullOrWhiteSpace(packageJsonContent))
        {
            return;
        }

        // If the JSON can't be parsed, DeserializeObject throws. The exception propagates through
        // TryFallback to Resolve, whose finally block still restores the .npmrc. A null result
        // leaves both sequences null.
        var packageJsonDeserialized = JsonConvert.DeserializeObject<PackageJsonDto>(packageJsonContent);

        var dependencies = packageJsonDeserialized?.Dependencies.EmptyIfNull().Select(x => new Package(x.Key, x.Value));
        var devDependencies = packageJsonDeserialized?.DevDependencies.EmptyIfNull().Select(x => new Package(x.Key, x.Value));

        this._dependencyResolutionService.AddPotentialPrivatePackage(dependencies, devDependencies);
    }

    /// <summary>
    /// Shared by the main run and the fallback, and differs only in the service passed in. It
    /// returns false only when lerna is needed but missing. Every caught failure still returns
    /// true, with the status and message set on the resolution service.
    /// </summary>
    private async Task<bool> TryResolveDependencies(
        INpmService service,
        string baseDirectory,
        string relativeFilePath,
        NpmResolveOptions npmResolveOptions)
    {
        Ensure.NotNull(nameof(npmResolveOptions), npmResolveOptions);
        Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
        Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);

        // The status starts as FullResults and the message as empty, so a second run, as in the
        // fallback, doesn't inherit the first run's values.
        this._dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
        this._dependencyResolutionService.SetMessage(string.Empty);

        var fullFilePath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
        var npmVersion = await service.NpmVersion(this._npmCommandExecutor);

        // Keyed by "name:version". V1 holds the entry's Id and V2 the full node, so each distinct
        // package version appears once however often it occurs in the tree.
        var allDependencies =
            new Dictionary<string, (ResolvedDependencyId V1, ResolvedDependencyV2 V2)>();

        var workingDirectory = _fileSystem.Path.GetDirectoryName(fullFilePath);

        try
        {
            // On npm 6 or older, lerna projects are bootstrapped instead of generating a lock
            // file. If lerna is missing, the result is LernaNotAvailable and no tree is built.
            if (npmVersion.Major <= 6 && npmResolveOptions.UseLerna)
            {
                if (!await this._lernaCommandExecutor.IsInstalled())
                {
                    this._dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.LernaNotAvailable);
                    return false;
                }

                // Run bootstrap service (ignore result since it might fail because of bugs in their service)
                await this.RunLernaService(fullFilePath, workingDirectory!, npmResolveOptions.LernaHoist);
            }
            else
            {
                // Generate package-lock.json for the given module

                await GeneratePackageLock(fullFilePath, workingDirectory!, service, npmResolveOptions);
            }

            // Signature verification is skipped in partial-results mode, and it is also skipped
            // for npm older than 8.15. For example, 8.14 leaves this false, while 8.15 and 9.0
            // both query the service.
            bool isSignaturesVerified = false;

            if (_scanArguments.ShouldResolvePartialResults == false)
            {
                if (npmVersion.Major > 8 || (npmVersion.Major == 8 && npmVersion.Minor >= 15))
                {
                    isSignaturesVerified = await service.IsSignaturesVerified(_npmCommandExecutor, workingDirectory!);
                }
            }

            // A working directory that differs from the lock-file directory means an app inside a
            // monorepo is being resolved. This flag, together with the workspace option, controls
            // how the service lists the tree.
            bool isResolvingAppsInMonoRepository = workingDirectory != npmResolveOptions.PackageLockDirectory;

            // Resolve all dependencies for the given module
            var npmListResult = await service.GenerateDependencyTree(
                this._npmCommandExecutor, workingDirectory, npmResolveOptions.HasWorkspaces, isResolvingAppsInMonoRepository, npmResolveOptions.PackageLockOnlyNotAllowed);

            // Extract all direct and indirect dependencies to easily iterate them later
            if (npmListResult.Dependencies != null)
            {
                // Top-level entries flagged Missing are skipped. Each remaining entry is a direct
                // dependency, and its own dev flag is passed down to all of its descendants.
                foreach (var (dependencyName, dependency) in npmListResult.Dependencies.EmptyIfNull()
                             .Where(p => !p.Value.Missing))
                {
                    this.ExtractDependenciesRecursive(
                        dependency,
                        dependencyName,
                        allDependencies,
                        true,
                        dependency.Dev,
                        isSignaturesVerified);
                }
            }

            // Registers every flattened entry with the resolution service and links parents to
            // children. This has to run after the whole map is built so that each child can be
            // found.
            this.CreateRelationshipBetweenResolvedDependencies(allDependencies);

            // The status is partial when there are more top-level entries than flattened ones. For
            // example, top-level {a, b (missing)} where a has child c flattens to {a, c}; 2 is not
            // greater than 2, so the status is FullResults. If a has no children, the map is {a},
            // 2 > 1 gives PartialResults.
            this._dependencyResolutionService.SetDependencyResolverStatus(
                (npmListResult.Dependencies?.Count ?? 0) > allDependencies.Count
                    ? DependencyResolverStatus.PartialResults
                    : DependencyResolverStatus.FullResults);
        }
        catch (PackageManagerException e)
        {
            // Package manager errors keep the status they carry. Any other exception maps to
            // FailedToResolve. In both cases the method returns normally, so Resolve can decide on
            // the fallback.
            this._logger.PackageManagerFailed(ResolvingModuleType.Npm.ToString(), nameof(NpmDependencyResolver), nameof(TryResolveDependencies), e.Message, e);
            this._dependencyResolutionService.SetDependencyResolverStatus(e.Status);
            this._dependencyResolutionService.SetMessage("Npm package manager failed - " + e.Message);
        }
        catch (Exception e)
        {
            this._logger.PackageManagerFailed(ResolvingModuleType.Npm.ToString(), nameof(NpmDependencyResolver), nameof(TryResolveDependencies), e.Message, e);
            this._dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
            this._dependencyResolutionService.SetMessage("Npm package manager dependency resolver failed - " + e.Message);
        }

        return true;
    }

    /// <summary>
    /// Asks npm for a config value only to find out whether the .npmrc can be read. Only a
    /// PrerequisiteException whose error text reports an environment-variable substitution failure
    /// triggers the rewrite, and any other exception propagates.
    /// </summary>
    private async Task CleanEnvVarsIfNonExisting(string workingDirectory, string npmRcFile)
    {
        try
        {
            await this._npmService.GetPackageLockConfigValue(this._npmCommandExecutor, workingDirectory);
        }
        catch (PrerequisiteException ex)
        {
            this._logger.Warning("Could not get configuration values from .npmrc config file");
            if (ex.Error.Contains("Failed to replace env in config"))
            {
                this._logger.Debug("Cleaning environment variables from .npmrc config file");
                // Every line containing "${" is dropped, for example `_authToken=${NPM_TOKEN}`.
                // All other lines are written back in their original order.
                var content = (await this._fileSystem.File.ReadAllLinesAsync(npmRcFile, this._cancellationToken))
                    .Where(line => line.Contains("${") == false);

                await this._fileSystem.File.WriteAllLinesAsync(npmRcFile, content, this._cancellationToken);
            }
        }
    }

    /// <summary>
    /// The whole file is rewritten, even when no line was removed.
    /// </summary>
    private async Task CleanScopedRegistriesIfUnreachable(string npmRcFile)
    {
        var npmRcFileContent = (await this._fileSystem.File.ReadAllLinesAsync(npmRcFile, this._cancellationToken));
        var updatedNpmRcFileContent = await this.ValidateFileRegistries(npmRcFileContent);

        await this._fileSystem.File.WriteAllLinesAsync(npmRcFile, updatedNpmRcFileContent, this._cancellationToken);
    }

    /// <summary>
    /// Checks each matching line one at a time with an awaited reachability call. Lines are kept in
    /// order, and only matching lines whose registry is unreachable are left out. A line that
    /// doesn't match the pattern is always kept.
    /// </summary>
    private async Task<IEnumerable<string>> ValidateFileRegistries(IEnumerable<string> content)
    {
        List<string> lines = new ();
        foreach (var line in content)
        {
            var match = this._scopedRegistriesRegex.Match(line);
            if (match.Success && await this._npmService.IsRegistryUnreachable(match.Groups["url"].Value))
            {
                continue;
            }

            lines.Add(line);
        }

        return lines;
    }

    private async Task BuildProxies(string npmRcFile)
    {
        // When neither proxy resolves to a value, the method returns before the .npmrc is touched.
        var httpProxy = this._proxyBuilder.GetHttpProxy(_scanArguments.Proxies, false);
        var httpsProxy = this._proxyBuilder.GetHttpsProxy(_scanArguments.Proxies, false);

        if (string.IsNullOrEmpty(httpProxy) && string.IsNullOrEmpty(httpsProxy))
        {
            return;
        }

        Ensure.NotNullOrEmpty(nameof(npmRcFile), npmRcFile);
        var proxiesToAdd = new List<string>();

        if (!string.IsNullOrEmpty(httpProxy))
        {
            proxiesToAdd.Add($"proxy={httpProxy}");
        }

        if (!string.IsNullOrEmpty(httpsProxy))
        {
            proxiesToAdd.Add($"https-proxy={httpsProxy}");
        }

        if (_fileSystem.File.Exists(npmRcFile))
        {
            // Every existing line containing "proxy=" is removed, which also covers "https-proxy="
            // and "noproxy=" lines, and the new proxy lines are appended at the end. Splitting
            // with RemoveEmptyEntries also drops blank lines from the file.
            var values = (await _fileSystem.ReadFileAsync(npmRcFile, _logger, _cancellationToken))
                .Split(new[] { "\r\n", "\n", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                .Where(line => !line.Contains("proxy="))
                .Concat(proxiesToAdd);

            await _fileSystem.WriteFileAsync(npmRcFile, string.Join(Environment.NewLine, values.ToArray()), _cancellationToken);
        }
        else
        {
            // When there is no .npmrc, a new one is created that holds only the proxy lines.
            await _fileSystem.WriteFileAsync(npmRcFile, string.Join(Environment.NewLine, proxiesToAdd.ToArray()), _cancellationToken);
        }
    }

    /// <summary>
    /// Determines whether the environment is healthy and ready to resolve Npm package manager modules.
    /// </summary>
    /// <param name="baseDirectory">The base directory of the repository being scanned.</param>
    /// <param name="relativeFilePath">The relative file path to the Npm package manager definition file.</param>
    /// <returns>The DependencyResolverStatus indicating the status of the Npm resolver pre-requisites check.</returns>
    private async Task<DependencyResolverStatus> CheckPreRequisitesStatus(string baseDirectory, string relativeFilePath)
    {
        // Check if the Npm environment is healthy
        Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
        Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);

        // ShouldNotBeResolved is returned before npm is probed, so a file that belongs to another
        // package manager never needs npm to be installed.
        if (!this.ShouldResolveFile(baseDirectory, relativeFilePath))
        {
            this._logger.PackageManagerShouldNotResolve(ResolvingModuleType.Npm.ToString(), relativeFilePath);
            return DependencyResolverStatus.ShouldNotBeResolved;
        }

        if (await this._npmService.IsInstalled(this._npmCommandExecutor))
        {
            return DependencyResolverStatus.FullResults;
        }

        this._logger.PackageManagerNotInstalled(ResolvingModuleType.Npm.ToString());
        return DependencyResolverStatus.NpmNotAvailable;
    }

    private bool ShouldResolveFile(string baseDirectory, string relativeFilePath)
    {
        var packageJsonFullPath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
        // For example, package.json next to yarn.lock alone gives false. package.json next to both
        // yarn.lock and package-lock.json gives true. package.json with no lock file at all gives
        // true. The file-name check ignores case.
        var shouldResolve = _fileSystem.Path.GetFileName(packageJsonFullPath).EqualsIgnoreCase("package.json") &&
                            // https://docs.npmjs.com/using-npm/package-spec.html
                            // We should run npm, if package-lock.json or npm-shrinkwrap.json exists,
                            // or if there is no yarn.lock
                            (_fileSystem.DoesFileExistInSameFolder(packageJsonFullPath, "package-lock.json") ||
                             _fileSystem.DoesFileExistInSameFolder(packageJsonFullPath, "npm-shrinkwrap.json") ||
                             _fileSystem.DoesFileExistInSameFolder(packageJsonFullPath, "yarn.lock") == false);

        if (!shouldResolve)
        {
            this._logger.PackageManagerShouldNotResolve(ResolvingModuleType.Npm.ToString(), relativeFilePath);
        }

        return shouldResolve;
    }

    /// <summary>
    /// Bootstrap only runs when neither package-lock.json nor npm-shrinkwrap.json sits beside the
    /// manifest, because npm can list an existing lock as it is.
    /// </summary>
    private async Task RunLernaService(string packageJsonFileFullPath, string workingDirectory, bool useHoistFlag)
    {
        if (!_fileSystem.DoesFileExistInSameFolder(packageJsonFileFullPath, "package-lock.json") &&
            !_fileSystem.DoesFileExistInSameFolder(packageJsonFileFullPath, "npm-shrinkwrap.json"))
        {
            await this._lernaCommandExecutor.RunBootstrapCommand(workingDirectory, useHoistFlag);
        }
    }

    private async Task GeneratePackageLock(
        string packageJsonFileFullPath,
        string workingDirectory,
        INpmService npmService,
        NpmResolveOptions options)
    {
        // When installs are allowed, a lock or shrinkwrap beside the manifest is used as it is.
        // When installs aren't allowed, only a package-lock.json in PackageLockDirectory, which
        // may be a workspace root, prevents a new one. A lone npm-shrinkwrap.json beside the
        // manifest then still leads to regeneration.
        if (options.InstallDependenciesAllowed)
        {
            if (_fileSystem.DoesFileExistInSameFolder(packageJsonFileFullPath, "package-lock.json") ||
                _fileSystem.DoesFileExistInSameFolder(packageJsonFileFullPath, "npm-shrinkwrap.json"))
            {
                return;
            }
        }
        else if (_fileSystem.File.Exists(_fileSystem.Path.Combine(options.PackageLockDirectory, "package-lock.json")))
        {
            return;
        }

        // When lock-only generation is not allowed, a full install runs instead. Both commands
        // receive the configured config file path, not the .npmrc edited in Resolve.
        if (options.PackageLockOnlyNotAllowed)
        {
            await npmService.RunInstallCommand(this._npmCommandExecutor, workingDirectory, options.ConfigFileFullPath);
        }
        else
        {
            await npmService.GeneratePackageLockFile(this._npmCommandExecutor, workingDirectory, options.ConfigFileFullPath);
        }
    }

    private void ExtractDependenciesRecursive(
        PackageLockDependency dependency,
        string dependencyName,
        IDictionary<string, (ResolvedDependencyId V1, ResolvedDependencyV2 V2)> extractedDependencies,
        bool isDirect,
        bool isDev,
        bool isSignaturesVerified)
    {
        // An entry without a version can't form a "name:version" key, so it is logged and skipped
        // together with its whole subtree.
        if (dependency.Version.IsNullOrWhitespace())
        {
            this._logger.Debug($"Dependency without version encountered while parsing dependencies. [name={dependencyName}]", dependency);
            return;
        }

        // A new node with a new Guid is built on every visit. It is only stored the first time its
        // key is seen; later visits merge their children and flags into the stored node.
        var extractedDependency = CreateNpmDependencyV2(Guid.NewGuid(), dependencyName, dependency.Version, isDirect, isDev, isSignaturesVerified, dependency.Resolved);
        var uniqueDependencyKey = dependencyName + ":" + dependency.Version;
        // If this package version is already stored, the direct, dev and verified flags are merged
        // into the stored node before recursing, so that node reflects every path seen so far.
        if (extractedDependencies.ContainsKey(uniqueDependencyKey))
        {
            ChangeIsDirectIfNeeded(extractedDependencies[uniqueDependencyKey].V2, extractedDependency);
            ChangeIsDevIfNeeded(extractedDependencies[uniqueDependencyKey].V2, extractedDependency);
            ChangeIsNpmVerifiedIfNeeded(extractedDependencies[uniqueDependencyKey].V2, extractedDependency);
        }

        // Children are recorded on this node as name:version ids, with duplicates skipped, and
        // each child is then flattened recursively. Children are never direct and inherit the
        // parent's dev flag.
        foreach (var (childDependencyName, childDependency) in dependency.Dependencies.EmptyIfNull())
        {
            if (childDependency.Version.IsNullOrWhitespace())
            {
                this._logger.Debug($"Dependency without version encountered while parsing dependencies. [name={childDependencyName}]", childDependency);
                continue;
            }

            var childDependencyId = new ChildDependencyId(childDependencyName, childDependency.Version);
            if (!extractedDependency.Children.Contains(childDependencyId))
            {
                extractedDependency.Children.Add(childDependencyId);
            }

            this.ExtractDependenciesRecursive(
                childDependency,
                childDependencyName,
                extractedDependencies,
                false,
                isDev,
                isSignaturesVerified);
        }

        // For example, lodash:4.17.21 found first under a dev-only tool and later as a direct
        // runtime dependency ends up with one stored node that is direct, not development, and has
        // the union of both child lists.
        if (extractedDependencies.TryGetValue(uniqueDependencyKey, out var existingExtractedDependency))
        {
            MergeExtractedChildrenNewTree(existingExtractedDependency.V2, extractedDependency);
            ChangeIsDirectIfNeeded(existingExtractedDependency.V2, extractedDependency);
            ChangeIsDevIfNeeded(existingExtractedDependency.V2, extractedDependency);
            ChangeIsNpmVerifiedIfNeeded(existingExtractedDependency.V2, extractedDependency);
        }
        else
        {
            extractedDependencies[uniqueDependencyKey] = (extractedDependency.Id, extractedDependency);
        }
    }

    private void CreateRelationshipBetweenResolvedDependencies(
        IDictionary<string, (ResolvedDependencyId V1, ResolvedDependencyV2 V2)> allDependencies)
    {
        foreach (var dependency in allDependencies)
        {
            var resolvedDependency = dependency.Value.V2;
            var resolvedDependencyChildDependencies = resolvedDependency.Children;

            this._dependencyResolutionService.AddDependency(resolvedDependency);

            // Each child is looked up by its string form in the same name:version map. When no
            // entry matches, TryGetValue leaves the default tuple with null parts, and no link is
            // added.
            resolvedDependencyChildDependencies.ForEach(i =>
            {
                allDependencies.TryGetValue(i?.ToString() ?? string.Empty, out var childDependency);
                if (childDependency.V1 != null && childDependency.V2 != null)
                {
                    this._dependencyResolutionService.AddChildDependency(resolvedDependency, childDependency.V2);
                }
            });
        }
    }

    /// <summary>
    /// Direct wins: once any path marks a package as direct, it stays direct.
    /// </summary>
    private static void ChangeIsDirectIfNeeded(ResolvedDependency dstResolvedDependency, ResolvedDependency srcResolvedDependency)
    {
        if (srcResolvedDependency.IsDirect)
        {
            dstResolvedDependency.IsDirect = true;
        }
    }

    /// <summary>
    /// Non-development wins: a package stays development only while every path reaching it is
    /// development.
    /// </summary>
    private static void ChangeIsDevIfNeeded(ResolvedDependency dstResolvedDependency, ResolvedDependency srcResolvedDependency)
    {
        if (!srcResolvedDependency.IsDevelopment)
        {
            dstResolvedDependency.IsDevelopment = false;
        }
    }

    /// <summary>
    /// The stored node takes the newer node's verified value. Within one run every node gets the
    /// same value, because isSignaturesVerified is passed unchanged through the recursion.
    /// </summary>
    private static void ChangeIsNpmVerifiedIfNeeded(ResolvedDependency dstResolvedDependency, ResolvedDependency srcResolvedDependency)
    {
        if (dstResolvedDependency.IsNpmVerified != srcResolvedDependency.IsNpmVerified)
        {
            dstResolvedDependency.IsNpmVerified = srcResolvedDependency.IsNpmVerified;
        }
    }

    /// <summary>
    /// Adds only the children that the stored node doesn't already have, using Equals on the child
    /// id, so repeated visits don't duplicate edges.
    /// </summary>
    private static void MergeExtractedChildrenNewTree(ResolvedDependencyV2 dstResolvedDependency, ResolvedDependencyV2 srcResolvedDependency)
    {
        var childDependencies = srcResolvedDependency.Children.Where(x => !dstResolvedDependency.Children.Any(y => y.Equals(x)));

        dstResolvedDependency.Children.AddRange(childDependencies);
    }

    /// <summary>
    /// The output shape is chosen by ShouldUseNewTreeStructure. ToArray makes the service's results
    /// concrete before they are returned.
    /// </summary>
    private IEnumerable<DependencyResolutionResult> EndDependencyResolution()
    {
        if (this._scanArguments.ShouldUseNewTreeStructure == false)
        {
            return this._dependencyResolutionService.EndDependencyResolutionOldTree().ToArray();
        }

        return this._dependencyResolutionService.EndDependencyResolution().ToArray();
    }

    /// <summary>
    /// Every npm node is created with fixed plugin and test flags set to false, and the lock file's
    /// resolved URL is kept in the additional data.
    /// </summary>
    private static ResolvedDependencyV2 CreateNpmDependencyV2(
        Guid nodeId,
        string name,
        string version,
        bool isDirect,
        bool isDevelopment,
        bool isSignaturesVerified,
        string? resolvedUrl = null)
    {
        return new ResolvedDependencyV2(
            id: nodeId,
            name: name,
            version: version,
            isDirect: isDirect,
            isDevelopment: isDevelopment,
            resolvingModuleType: ResolvingModuleType.Npm,
            isPluginDependency: false,
            isTestDependency: false,
            additionalData: new ResolvedDependencyAdditionalData
            {
                ResolvedUrl = resolvedUrl
            },
            isNpmVerified: isSignaturesVerified);
    }
}
