/*
 * Builds the dependency graph of a bower project by querying `bower info` for each declared
 * dependency and, transitively, for their dependencies. Production and dev dependencies from
 * bower.json are walked in two separate passes. Each pass has its own stack of pending queries and
 * two dictionaries: resolved packages keyed by name#version, and a map from each issued query to
 * the package it returned. Workers run in batches of up to five, but the bower call itself is
 * serialized by a lock. When a pass ends, AddPackages turns the collected packages into resolved
 * dependencies and links parents to children. The bower config is prepared before resolution and
 * restored afterwards, even on failure.
 */
using System.Collections.Concurrent;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Bower.CommandExecution;
using Peldera.SourceResolver.Bower.Models;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.Services;
using System.IO.Abstractions;
using System.Threading;
using Nito.AsyncEx;

namespace Peldera.SourceResolver.Bower.DependencyResolution;

public sealed class BowerDependencyHandler : IBowerDependencyHandler
{
    /// <summary>
    /// Workers per batch. Only parsing and stack updates overlap, because each bower info call runs
    /// under _semaphoreObject.
    /// </summary>
    private const int Threads = 5;
    /// <summary>
    /// Appended to keys so that the same package can be recorded separately as production and as
    /// development.
    /// </summary>
    private const string DevSuffix = "!Dev";

    private readonly IBowerCommandExecutor _bowerCommandExecutor;
    private readonly CancellationToken _cancellationToken;
    private readonly IBowerConfigHandler _bowerConfigHandler;
    private readonly IFileSystem _fileSystem;
    private readonly IJsonFileParser _jsonFileParser;
    private readonly IExtendedLogger _logger;
    private readonly IScanArguments _scanArguments;
    /// <summary>
    /// Shared by every worker of this handler, so at most one bower info command runs at a time.
    /// </summary>
    private readonly AsyncLock _semaphoreObject = new();

    public BowerDependencyHandler(
        ICancellationTokenProvider cancellationTokenProvider,
        IScanArgumentsProvider scanArgumentsProvider,
        IBowerCommandExecutor bowerCommandExecutor,
        IBowerConfigHandler bowerConfigHandler,
        IJsonFileParser jsonFileParser,
        IExtendedLogger logger,
        IFileSystem fileSystem)
    {
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _bowerCommandExecutor = bowerCommandExecutor;
        _bowerConfigHandler = bowerConfigHandler;
        _jsonFileParser = jsonFileParser;
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public async Task PopulateDependencies(IDependencyResolutionService dependencyResolutionService,
        string workingDirectory, string configFilePath)
    {
        var manifestFile = _fileSystem.Path.Combine(workingDirectory, Constants.ManifestFileName);

        try
        {
            // additionalParameters stays null when no extra bower arguments were given.
            _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.BOWER, out var additionalParameters);

            // The config must be prepared before any bower info call, and the finally block undoes
            // it whatever happens.
            await _bowerConfigHandler.PrepareDependencyResolution(workingDirectory, configFilePath);

            var jsonManifest = _jsonFileParser.Parse<PackageJsonDto>(manifestFile);

            if (!jsonManifest.Dependencies.IsNullOrEmpty())
            {
                await CollectPackagesInfo(dependencyResolutionService, jsonManifest.Dependencies,
                    additionalParameters, workingDirectory, false);
            }

            if (!jsonManifest.DevDependencies.IsNullOrEmpty())
            {
                await CollectPackagesInfo(dependencyResolutionService, jsonManifest.DevDependencies,
                    additionalParameters, workingDirectory, true);
            }
        }
        catch (Exception exception)
        {
            _logger.PackageManagerFailed(ResolvingModuleType.Bower.ToString(), nameof(BowerDependencyHandler),
                nameof(PopulateDependencies), "Unexpected error while resolving " + manifestFile, exception);
            // Rethrown after logging. This includes the exception GetPackageInfo raises when
            // partial results are off, which reaches here through Task.WhenAll.
            throw;
        }
        finally
        {
            await _bowerConfigHandler.RestoreOriginalState(workingDirectory, configFilePath);
        }
    }

    private async Task CollectPackagesInfo(IDependencyResolutionService dependencyResolutionService,
        IReadOnlyDictionary<string, string> directDependencies, string additionalParameters, string workingDirectory,
        bool isDevelopment)
    {
        // Fresh for each pass, so packages from the dev pass are kept apart from production ones;
        // their keys also carry the !Dev suffix.
        var packageInfos = new ConcurrentDictionary<string, PackageInfo>();
        var consultedKeys = new ConcurrentDictionary<string, string>();

        await CollectPackagesInfo(dependencyResolutionService, directDependencies, packageInfos, consultedKeys,
            additionalParameters, workingDirectory, isDevelopment);
        AddPackages(dependencyResolutionService, packageInfos, consultedKeys);
    }

    private async Task CollectPackagesInfo(IDependencyResolutionService dependencyResolutionService,
        IReadOnlyDictionary<string, string> directDependencies,
        ConcurrentDictionary<string, PackageInfo> packageInfos,
        ConcurrentDictionary<string, string> consultedKeys,
        string additionalParameters,
        string workingDirectory,
        bool isDevelopment)
    {
        // Seeds the stack with the direct dependencies, converted to query strings and marked as
        // direct.
        var stack = new ConcurrentStack<Dependency>(directDependencies.Select(p =>
            new Dependency(BuildCommandString(p.Key, p.Value), true, isDevelopment)));

        // Each round pops up to five queries and waits for all of them. Children pushed during a
        // round are picked up by later rounds, so the walk ends only when a round leaves the stack
        // empty. Because it is a stack, the most recently found children are queried first.
        while (!stack.IsEmpty && !_cancellationToken.IsCancellationRequested)
        {
            var workers = new Task[Threads];

            for (var i = 0; i < Threads; i++)
            {
                if (stack.TryPop(out var dependency))
                {
                    workers[i] = CollectPackageInfoWorker(dependencyResolutionService, packageInfos, consultedKeys,
                        stack, additionalParameters, workingDirectory, dependency);
                }
                else
                {
                    // Empty slots get a completed task so that Task.WhenAll receives no null
                    // entries.
                    workers[i] = Task.CompletedTask;
                }
            }

            await Task.WhenAll(workers);
        }
    }

    private async Task CollectPackageInfoWorker(IDependencyResolutionService dependencyResolutionService,
        ConcurrentDictionary<string, PackageInfo> packageInfos, ConcurrentDictionary<string, string> consultedKeys,
        ConcurrentStack<Dependency> stack, string additionalParameters, string workingDirectory,
        Dependency dependency)
    {
        CommandResult result;

        using (await _semaphoreObject.LockAsync(_cancellationToken))
        {
            // Checked again after the lock is acquired, so no new bower call starts once the scan
            // is cancelled.
            if (_cancellationToken.IsCancellationRequested)
            {
                return;
            }
            
            result = await _bowerCommandExecutor.GetPackageInfo(workingDirectory, dependency.Command,
                additionalParameters);
        }

        // Reached only when partial results are enabled, since GetPackageInfo throws otherwise.
        // This package and its subtree are skipped, and the resolver status is set to
        // FailedToResolve.
        if (result.ExitCode != 0)
        {
            dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
            return;
        }

        var package = _jsonFileParser.ParseString<PackageInfo>(result.Output);

        // A null parse records no consulted key for this query, so its parent later logs the child
        // as not found.
        if (package == null)
        {
            _logger.Warning($"Could not get package information for bower {dependency.Command} package.");
            return;
        }

        package.IsDirect = dependency.IsDirect;
        package.IsDevelopment = dependency.IsDevelopment;

        // The key uses the version bower resolved. For example, jquery resolved to 3.1.1 in the
        // dev pass gives jquery#3.1.1!Dev, so two ranges resolving to the same version share one
        // entry.
        var packageInfoKey = BuildSimpleKey(package.GetName(), package.GetVersion(), package.IsDevelopment);
        var isNewPackage = packageInfos.TryAdd(packageInfoKey, package);

        // Recorded even when the package already exists, so a different range that resolved to it
        // can still be linked as a child.
        AddConsultedKeys(dependency, package, consultedKeys, packageInfoKey);

        // A repeated package stops here, which keeps its subtree from being queued a second time.
        if (!isNewPackage)
        {
            return;
        }

        // Regular dependencies inherit the parent's dev flag, while a package's own
        // devDependencies are always treated as development.
        AddValidDependencies(package.GetDependencies().EmptyIfNull(), package.IsDevelopment, consultedKeys, stack);
        AddValidDependencies(package.GetDevDependencies().EmptyIfNull(), true, consultedKeys, stack);
    }

    private static void AddValidDependencies(IEnumerable<KeyValuePair<string, string>> keyValuePairs, bool isDevelopment,
        ConcurrentDictionary<string, string> consultedKeys, ConcurrentStack<Dependency> stack)
    {
        foreach (var (name, version) in keyValuePairs)
        {
            var dependencyCommand = BuildCommandString(name, version);
            var consultedKey = BuildConsultedKey(dependencyCommand, isDevelopment);
            // Only queries that have already been answered are filtered out. A query that is
            // queued but not yet run can be pushed again; the second result is then dropped by the
            // TryAdd check in the worker, at the cost of one extra bower call.
            if (!consultedKeys.ContainsKey(consultedKey))
            {
                stack.Push(new Dependency(dependencyCommand, false, isDevelopment));
            }
        }
    }

    private static void AddConsultedKeys(Dependency dependency, PackageInfo package,
        ConcurrentDictionary<string, string> consultedKeys, string packageInfoKey)
    {
        // package.IsDevelopment equals dependency.IsDevelopment at this point, so the key matches
        // the ones AddValidDependencies and AddChildren build. TryAdd keeps the first mapping.
        var consultedDependencyKey = BuildConsultedKey(dependency.Command, package.IsDevelopment);

        consultedKeys.TryAdd(consultedDependencyKey, packageInfoKey);
    }

    private void AddPackages(IDependencyResolutionService dependencyResolutionService,
        IReadOnlyDictionary<string, PackageInfo> packageInfos, IReadOnlyDictionary<string, string> consultedKeys)
    {
        // A cancelled scan adds nothing from this pass, not even the packages already collected.
        if (_cancellationToken.IsCancellationRequested)
        {
            return;
        }

        var packages = new Dictionary<string, ResolvedDependencyV2>();
        var childrenInfo = new Dictionary<string, List<string>>();

        // First pass: converts each package, registers it with the service and finds its child
        // keys. Each child is found by rebuilding the same query string from the declared name and
        // range, looking it up in consultedKeys, and then looking up the result in packageInfos.
        foreach (var (key, packageInfo) in packageInfos)
        {
            var resolvedDependency = packageInfo.ToResolvedDependencyV2();
            var children = new List<string>();

            void AddChildren(IEnumerable<KeyValuePair<string, string>> keyValuePairs, bool isDevelopment)
            {
                foreach (var (name, version) in keyValuePairs)
                {
                    var commandString = BuildCommandString(name, version);
                    var dependencyKey = BuildConsultedKey(commandString, isDevelopment);

                    // A child is missing when its query failed, parsed to null or never ran
                    // because of cancellation.
                    if (!consultedKeys.TryGetValue(dependencyKey, out var childKey))
                    {
                        _logger.Warning($"The information of the package {dependencyKey} was not found.");
                        continue;
                    }

                    if (!packageInfos.TryGetValue(childKey, out var child))
                    {
                        _logger.Warning($"The information of the package {childKey} was not found.");
                        continue;
                    }

                    resolvedDependency.Children.Add(new ChildDependencyId(child.GetName(), child.GetVersion()));
                    children.Add(childKey);
                }
            }

            AddChildren(packageInfo.GetDependencies().EmptyIfNull(), packageInfo.IsDevelopment);
            AddChildren(packageInfo.GetDevDependencies().EmptyIfNull(), true);

            dependencyResolutionService.AddDependency(resolvedDependency);
            packages.Add(key, resolvedDependency);
            childrenInfo.Add(key, children);
        }

        // Links are added only after every package is registered, and every childKey came from
        // packageInfos, so both lookups in packages succeed.
        foreach (var (key, childKeys) in childrenInfo)
        {
            foreach (var childKey in childKeys)
            {
                dependencyResolutionService.AddChildDependency(packages[key], packages[childKey]);
            }
        }
    }

    /// <summary>
    /// Builds the bower info argument, with both parts trimmed. A plain range is quoted: jquery
    /// with ~3.1.0 gives jquery#'~3.1.0'. A version containing / or #, such as owner/lib#v1, gives
    /// jquery=owner/lib#v1.
    /// </summary>
    private static string BuildCommandString(string name, string version)
    {
        if(!version.Contains('/') && !version.Contains('#'))
        {
            return name.Trim() + "#'" + version.Trim() + "'";
        }
        
        return name.Trim() + "=" + version.Trim();
    }

    private static string BuildSimpleKey(string name, string version, bool isDev) =>
        name + "#" + version + GetDevSuffix(isDev);

    private static string GetDevSuffix(bool isDev) => isDev ? DevSuffix : string.Empty;

    /// <summary>
    /// Keys queries rather than packages: jquery#'~3.1.0' in the dev pass becomes
    /// jquery#'~3.1.0'!Dev.
    /// </summary>
    private static string BuildConsultedKey(string command, bool isDev) => command + GetDevSuffix(isDev);

    /// <summary>
    /// One pending bower info query: the built argument plus the direct and development flags,
    /// which override those of the parsed result.
    /// </summary>
    private struct Dependency
    {
        public string Command { get; }

        public bool IsDirect { get; }

        public bool IsDevelopment { get; }

        public Dependency(string command, bool isDirect, bool isDevelopment)
        {
            Command = command;
            IsDirect = isDirect;
            IsDevelopment = isDevelopment;
        }
    }
}
