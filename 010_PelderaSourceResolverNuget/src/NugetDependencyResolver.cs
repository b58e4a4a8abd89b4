/*
 * Resolves a .NET project's NuGet packages into a dependency tree held by a shared resolution
 * service. Both public entry points time a call to Resolve. Resolve resets the service, checks
 * that the CLI can resolve, and restores the project to get a lock file. It then builds one entry
 * per package name and version across all target frameworks, passing each version through the
 * framework's own package versions, where a higher framework version wins. Entries are then linked
 * to their children, project references missing from the result are flagged as possibly private,
 * and the service's accumulated state is returned as an array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.IO.Abstractions;
using Peldera.Infra;
using Peldera.SourceResolver.Nuget.Parsers;
using Peldera.SourceResolver.Nuget.Replacements;
using Peldera.SourceResolver.Nuget.TargetFramework;
using Peldera.SourceResolver.Nuget.Models;
using Peldera.SourceResolver.Nuget.NugetSourceManagement;
using Peldera.SourceResolver.Nuget.Services;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.Nuget;

public sealed class NugetDependencyResolver : IDependencyResolver
{
    private readonly IFrameworkDependenciesProvider _frameworkDependenciesProvider;
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly ITargetFrameworkProvider _targetFrameworkProvider;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    /// <summary>
    /// Read once at construction. When true, framework versions are looked up per target framework
    /// and config sources are cleaned before restore.
    /// </summary>
    private readonly bool _shouldResolvePartialResults;
    private readonly ISourceCleaner _sourceCleaner;
    private readonly INugetService _nugetService;
    private readonly ICsprojParser _csprojParser;
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;

    public NugetDependencyResolver(
        IFrameworkDependenciesProvider frameworkDependenciesProvider,
        IDependencyResolutionService dependencyResolutionService,
        ITargetFrameworkProvider targetFrameworkProvider,
        IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider,
        ISourceCleaner sourceCleaner,
        INugetService nugetService,
        ICsprojParser csprojParser,
        IExtendedLogger logger,
        IFileSystem fileSystem)
    {
        _logger = logger;
        _csprojParser = csprojParser;
        _nugetService = nugetService;
        _sourceCleaner = sourceCleaner;
        _executionTimeCollector = executionTimeCollector;
        _targetFrameworkProvider = targetFrameworkProvider;
        _dependencyResolutionService = dependencyResolutionService;
        _frameworkDependenciesProvider = frameworkDependenciesProvider;
        _shouldResolvePartialResults = scanArgumentsProvider.GetScanArguments().ShouldResolvePartialResults;
        _fileSystem = fileSystem;
    }

    /// <summary>
    /// Entry point that ends with the older tree form. The local function lets the time collector
    /// measure the whole of Resolve under the manifest path.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory,
        string relativeFilePath, ResolveOptions resolveOptions)
    {
        Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesInternal() =>
            Resolve(resolveOptions, baseDirectory, relativeFilePath);
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
            ResolveDependenciesInternal, "DependencyResolver", relativeFilePath,
            ResolvingModuleType.Nuget.ToString());
    }

    /// <summary>
    /// Same as ResolveDependencies but ends with the new tree form. Its parameters come in a
    /// different order.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(ResolveOptions resolveOptions,
        string baseDirectory, string relativeFilePath)
    {
        Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesInternal() =>
            Resolve(resolveOptions, baseDirectory, relativeFilePath, useNewTree:true);
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
            ResolveDependenciesInternal, "DependencyResolver", relativeFilePath,
            ResolvingModuleType.Nuget.ToString());
    }

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(ResolveOptions resolveOptions,
        string baseDirectory,
        string relativeFilePath, bool useNewTree=false)
    {
        Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
        Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);

        // Starts a fresh resolution on the shared service. Every later Set or Add call and the
        // final End call act on the state begun here, so it has to run first.
        _dependencyResolutionService.ResetDependencyResolution();
        var fullFilePath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);

        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Nuget);
        // If the CLI check below fails, NugetNotAvailable stays the status, because the early return sets
        // no other status and adds no dependencies.
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.NugetNotAvailable);

        bool invalidNugetPath = await _nugetService.IsUnableToResolveThroughCli(baseDirectory);

        if (invalidNugetPath)
        {
            _logger.Error("Nuget package manager is not installed");
            return EndDependencyResolution(useNewTree);
        }

        try
        {
            string? configFile = null;
            // Only NugetResolveOptions carry a config path. With any other options type, or an
            // empty path, restore runs with a null config file.
            if (resolveOptions is NugetResolveOptions nugetResolveOptions)
            {
                configFile = nugetResolveOptions.NugetConfigFullPath.HasValue
                    ? nugetResolveOptions.NugetConfigFullPath.Value
                    : null;

                // This runs in partial-results mode even when configFile is null.
                if (_shouldResolvePartialResults)
                {
                    await _sourceCleaner.CleanNugetConfigSources(configFile);
                }
            }

            var projectLockFile = await _nugetService.ResolveDependencies(baseDirectory, relativeFilePath, configFile);
            // FullResults is set as soon as restore returns. A run with no lock file, or one without
            // target frameworks, therefore ends with this status and no dependencies.
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);

            if (projectLockFile.HasValue)
            {
                var value = projectLockFile.Value;
                if (value?.TargetFrameWorks != null)
                {
                    // GetResolvedDependencies must finish first, because both later steps read its
                    // map keyed by name:version. The lock file's own status replaces FullResults only
                    // after the tree is filled.
                    var allDependencies = await GetResolvedDependencies(value);

                    CreateRelationshipBetweenResolvedDependencies(allDependencies);
                    await AddPotentialPrivatePackages(allDependencies.Keys.ToHashSet(), fullFilePath);
                    _dependencyResolutionService.SetDependencyResolverStatus(value.DependencyResolverStatus);
                }
                else
                {
                    _logger.Warning("Lock file contains no target frameworks. Probably the project does not contain dependencies");
                }
            }
        }
        catch (PackageManagerException exception)
        {
            // A PackageManagerException carries its own status, while any other exception is
            // reported as ExceptionOccurred. Either way control falls through to
            // EndDependencyResolution, so whatever was added to the service before the throw is
            // still returned, with the failure status and message.
            exception.Log(_logger);
            _dependencyResolutionService.SetDependencyResolverStatus(exception.Status);
            _dependencyResolutionService.SetMessage("Nuget package manager failed - " + exception.Message);
        }
        catch (Exception exception)
        {
            _logger.Warning($"Exception was thrown while trying to resolve file {relativeFilePath} with Resolver {typeof(NugetDependencyResolver)}", exception);
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
            _dependencyResolutionService.SetMessage("NugetDependencyResolver failed - " + exception.Message);
        }

        return EndDependencyResolution(useNewTree);
    }

    private IEnumerable<DependencyResolutionResult> EndDependencyResolution(bool useNewTree)
    {
        // useNewTree picks which shape the service emits. ToArray materializes it, so callers get
        // a fixed array rather than a lazy sequence.
        var tree = useNewTree
            ? _dependencyResolutionService.EndDependencyResolution()
            : _dependencyResolutionService.EndDependencyResolutionOldTree();
        return tree.ToArray();
    }

    private static bool NotSupportedDependencyType(NugetDependencyType dependencyType)
    {
        // Only Direct and Transitive entries are kept. Any other dependency type is skipped by the
        // caller and never gets a key.
        var supported = dependencyType switch
        {
            NugetDependencyType.Direct => true,
            NugetDependencyType.Transitive => true,
            _ => false
        };
        return !supported;
    }

    private void CreateRelationshipBetweenResolvedDependencies(
        IDictionary<string, (ResolvedDependencyId ResolvedDependencyId, ResolvedDependencyV2 ResolvedDependency)> allDependencies)
    {
        // Each entry is added once. Its children are linked by looking up
        // ChildDependencyId.ToString() in the same map, so a child is linked only if that text
        // equals its name:version key.
        foreach (var (_, (_, resolvedDependency)) in allDependencies)
        {
            var children = resolvedDependency.Children;
            _dependencyResolutionService.AddDependency(resolvedDependency);
            foreach (var childDependencyId in children)
            {
                // A missing key leaves dependency as a default tuple with both parts null, which
                // the check below skips. This drops children whose own lock entry had an
                // unsupported type.
                allDependencies.TryGetValue(childDependencyId.ToString(), out var dependency);
                if (dependency.ResolvedDependencyId != null && dependency.ResolvedDependency != null)
                {
                    _dependencyResolutionService.AddChildDependency(resolvedDependency, dependency.ResolvedDependency);
                }
            }
        }
    }

    /// <summary>
    /// Builds a map keyed by name:version over every target framework. A package at the same final
    /// version in two frameworks becomes one entry: A:1.0.0 seen under two frameworks carries both
    /// framework names and the union of its children. A:1.0.0 and A:2.0.0 stay separate entries,
    /// each with its own Guid id.
    /// </summary>
    private async Task<IDictionary<string, (ResolvedDependencyId ResolvedDependencyId, ResolvedDependencyV2 ResolvedDependency)>> GetResolvedDependencies(ProjectLockFile projectLockFile)
    {
        var resolvedDependencies =
            new Dictionary<string, (ResolvedDependencyId ResolvedDependencyId, ResolvedDependencyV2 ResolvedDependency)>();

        IDictionary<string, string> frameworkDependencies = new Dictionary<string, string>();

        // Without partial results, the framework versions are loaded once for an unknown platform
        // and used for every target framework. With partial results, they are reloaded per
        // framework inside the loop.
        if (!_shouldResolvePartialResults)
        {
            frameworkDependencies = await _frameworkDependenciesProvider
                .GetFrameworkDependencies(DotNetPlatform.Unknown, false);
        }

        foreach (var (targetFramework, dependencies) in projectLockFile.TargetFrameWorks)
        {
            var numberOfOverrides = 0;
            // Per-framework cache from package name to final version. GetFinalVersion fills it for
            // parents and children alike, so a child id carries the same version as the key its
            // own entry gets in this framework, and each override is counted once.
            var versionsReplaced = new Dictionary<string, string>();
            var standardTargetFramework = _targetFrameworkProvider.UniformedTargetFramework(targetFramework);

            if (_shouldResolvePartialResults)
            {
                frameworkDependencies = await _frameworkDependenciesProvider
                    .GetFrameworkDependencies(standardTargetFramework, true);
            }

            foreach (var (packageName, dependency) in dependencies)
            {
                if (NotSupportedDependencyType(dependency.Type))
                    continue;

                var version = GetFinalVersion(frameworkDependencies, versionsReplaced, ref numberOfOverrides,
                    packageName, dependency.Version);

                var key = packageName + ":" + version;
                var direct = dependency.Type == NugetDependencyType.Direct;
                // Children are computed even for a key already seen, so a later framework can add
                // children the first one lacked.
                var children = GetChildren(dependencies, frameworkDependencies, dependency, versionsReplaced, ref numberOfOverrides);

                // A first sighting creates the entry with a new Guid. Later sightings only add the
                // framework and any children not yet present, keeping the first entry's id and
                // direct flag.
                if (!resolvedDependencies.ContainsKey(key))
                {
                    var resolvedDependency = ResolvedDependencyCreator.CreateNuget(
                        Guid.NewGuid(),
                        packageName,
                        version,
                        direct,
                        children,
                        new HashSet<string>
                        {
                            standardTargetFramework.ToString()
                        });

                    resolvedDependencies[key] = (resolvedDependency.Id, resolvedDependency);
                }
                else
                {
                    var resolvedDependency = resolvedDependencies[key].ResolvedDependency;
                    resolvedDependency.TargetFrameworks.Add(standardTargetFramework.ToString());
                    resolvedDependency.Children.AddRange(children.Except(resolvedDependency.Children));
                }
            }

            // The count covers only this target framework, because the counter and cache restart
            // for each one.
            _logger.Info($"{numberOfOverrides} packages where the version was replaced by the framework.");
        }

        return resolvedDependencies;
    }

    /// <summary>
    /// Turns a lock entry's dependency names into child ids. The version comes from the child's own
    /// lock entry, not from the value in the Dependencies map, which is ignored. It then goes
    /// through the same framework override as the child's own entry. A null Dependencies map gives
    /// no children.
    /// </summary>
    private IEnumerable<ChildDependencyId> GetChildren(IDictionary<string, ProjectLockFileDependency> lockFileDependencies,
        IDictionary<string, string> frameworkDependencies,
        ProjectLockFileDependency lockFileDependency,
        IDictionary<string, string> versionsReplaced,
        ref int numberOfOverrides)
    {
        var childrenIds = new List<ChildDependencyId>();

        foreach (var (packageName, _) in lockFileDependency.Dependencies.EmptyIfNull())
        {
            if (!lockFileDependencies.TryGetValue(packageName, out var child))
            {
                continue;
            }

            var version = GetFinalVersion(frameworkDependencies, versionsReplaced, ref numberOfOverrides, packageName,
                child.Version);

            childrenIds.Add(new ChildDependencyId(packageName, version));
        }

        return childrenIds;
    }

    private string GetFinalVersion(IDictionary<string, string> frameworkDependencies,
        IDictionary<string, string> alreadyReplaced,
        ref int numberOfOverrides,
        string packageName,
        string version)
    {
        // With no framework versions, the lock version is returned unchanged, and nothing is
        // cached or counted.
        if (frameworkDependencies is null || frameworkDependencies.Count == 0)
        {
            return version;
        }

        // The first answer for a name is reused, so repeat calls for parents and children neither
        // compare again nor count again.
        if (alreadyReplaced.TryGetValue(packageName, out var replacedVersion))
        {
            return replacedVersion;
        }

        // The match is greedy and unanchored. For example,
        // runtime.linux-x64.runtime.native.System.IO.Ports becomes System.IO.Ports, so native
        // runtime packages are looked up under their managed package name. Names without a match
        // are unchanged.
        var replacedPackage = Regex.Replace(packageName, @"runtime.*native\.", string.Empty);

        // Example: lock version 4.5.0 against framework version 4.7.1 gives 4.7.1 and adds one
        // override. A framework version of 4.0.0 leaves 4.5.0.
        if (frameworkDependencies.TryGetValue(replacedPackage, out replacedVersion) &&
            ShouldBeOverriden(version, replacedVersion))
        {
            _logger.Debug($"Package version replaced. Package name {packageName} old version {version} new version {replacedVersion}.");
            // Add cannot hit a duplicate here, because the lookup above already returned for any
            // cached name.
            alreadyReplaced.Add(packageName, replacedVersion);
            numberOfOverrides++;
            return replacedVersion;
        }

        // The unchanged version is cached too, so a name is compared against the framework only
        // once per target framework.
        alreadyReplaced.Add(packageName, version);
        return version;
    }

    private static bool ShouldBeOverriden(string packageVersion, string frameworkVersion)
    {
        // A version that System.Version cannot parse, such as one with a pre-release suffix,
        // becomes null. A null counts as lower than any parsed framework version and is replaced.
        // An unparseable framework version never replaces anything.
        Version.TryParse(packageVersion, out var currentVersion);
        Version.TryParse(frameworkVersion, out var replacedVersion);
        return currentVersion < replacedVersion;
    }

    private async Task AddPotentialPrivatePackages(IReadOnlySet<string> allDependenciesKeys, string csProjPath)
    {
        // Project references are matched against the name:version keys with a case-insensitive
        // linear scan. Any reference whose text is not among them is reported as a potential
        // private package. The keys hold final, possibly overridden, versions.
        var potentialPrivatePackages = (await _csprojParser.GetPackageReferences(csProjPath))
            .Where(reference => !allDependenciesKeys.Contains(reference.ToString(),
                StringComparer.InvariantCultureIgnoreCase))
            .ToList();

        _dependencyResolutionService.AddPotentialPrivatePackage(potentialPrivatePackages);
    }
}
