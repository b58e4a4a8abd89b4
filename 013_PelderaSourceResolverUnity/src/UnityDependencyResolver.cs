/*
 * Builds a Unity project's dependency graph inside the shared resolution service and reports each
 * run's time to the execution time collector. With a lock file, every lock entry becomes a node,
 * with depth 0 marking direct ones, and each entry's listed dependencies are linked under it.
 * Without one, manifest entries become direct nodes, and each bundled package.json chosen by the
 * analyzer links its dependencies under the entry named by its folder. A local map per run lets
 * repeated packages share one node. Each return ends the service's resolution in the old or new
 * tree form chosen by the scan arguments.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Unity;
using Peldera.SourceResolver.Unity.DependencyResolution;
using Peldera.SourceResolver.Unity.DependencyResolution.Models;

namespace Peldera.SourceResolver.Unity;

public sealed class UnityDependencyResolver : IDependencyResolver
{
    private readonly IDependencyResolutionService _resolutionService;
    private readonly IUnityPackageManagerClient _client;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IFileSystem _fileSystem;
    private readonly IScanArguments _scanArguments;

    public UnityDependencyResolver(
        IDependencyResolutionService resolutionService,
        IScanArgumentsProvider scanArgumentsProvider,
        IUnityPackageManagerClient client,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IFileSystem fileSystem)
    {
        _resolutionService = resolutionService;
        _client = client;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _fileSystem = fileSystem;
        // Scan arguments are read once here, so the tree format is fixed for this resolver
        // instance's lifetime.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    /// <summary>
    /// Both public entry points run the same Resolve under the same metric name. Which tree shape
    /// comes back depends only on the scan arguments, not on which method was called.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(
        string baseDirectory,
        string relativeFilePath,
        ResolveOptions resolveOptions)
    {
        return _executionTimeCollector
            .CollectExecutionTimeForManifestFileByFlowAsync(
                () => Resolve(resolveOptions, baseDirectory, relativeFilePath),
                "DependencyResolver",
                relativeFilePath,
                ResolvingModuleType.Unity.ToString());
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(
        ResolveOptions resolveOptions,
        string baseDirectory,
        string relativeFilePath)
    {
        return _executionTimeCollector
            .CollectExecutionTimeForManifestFileByFlowAsync(
                () => Resolve(resolveOptions, baseDirectory, relativeFilePath),
                "DependencyResolver",
                relativeFilePath,
                ResolvingModuleType.Unity.ToString());
    }

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(
        ResolveOptions resolveOptions,
        string baseDirectory,
        string relativeFilePath)
    {
        // Options of any other type reset the service's current resolution and return whatever it
        // ends with, after logging the dependency type.
        if (resolveOptions is not UnityResolveOptions unityResolveOptions)
        {
            _resolutionService.ResetDependencyResolution();
            _logger.Warning($"Invalid Unity resolve options for type: {resolveOptions.DependencyType}");
            return EndDependencyResolutionResult();
        }

        // Keys differ by path: the manifest path keys by package name, while the lock path keys by
        // the identifier's string form, which also carries the version.
        IDictionary<string, ResolvedDependencyV2> dependencies = new Dictionary<string, ResolvedDependencyV2>();

        // Both the flag and the path must be set; otherwise the manifest and bundled package path
        // runs.
        if (unityResolveOptions is { HasLockFile: true, LockFile: not null })
        {
            return ProcessLockFileContent(baseDirectory, relativeFilePath, unityResolveOptions, dependencies);
        }

        // The manifest must be processed first, because bundled packages find their parent by name
        // in the map it fills.
        await ProcessManifest(baseDirectory, relativeFilePath, dependencies);
        await ProcessTransitiveDependencies(baseDirectory, unityResolveOptions, dependencies);
        _resolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
        return EndDependencyResolutionResult();
    }

    private async Task ProcessManifest(
        string baseDirectory,
        string relativeFilePath,
        IDictionary<string, ResolvedDependencyV2> dependencies)
    {
        // Status is set to ShouldNotBeResolved before reading; it is raised to FullResults once the
        // manifest and its bundled packages have been read.
        SetFileResolution(relativeFilePath, DependencyResolverStatus.ShouldNotBeResolved);
        var manifestDependencies = await _client.Resolve(baseDirectory, relativeFilePath);

        foreach (var (name, version) in manifestDependencies)
        {
            var rootDependency = new ResolvedDependencyV2(
                Guid.NewGuid(),
                name,
                version,
                true,
                false,
                ResolvingModuleType.Unity);
            dependencies[rootDependency.Id.Name] = rootDependency;
            _resolutionService.AddDependency(rootDependency);
        }
    }

    private IEnumerable<DependencyResolutionResult> ProcessLockFileContent(
        string baseDirectory,
        string relativeFilePath,
        UnityResolveOptions unityResolveOptions,
        IDictionary<string, ResolvedDependencyV2> dependencies)
    {
        // Blocks on the lock read with .Result, so a read or JSON exception reaches the caller
        // wrapped in an AggregateException.
        var lockFile = _client.ResolveLock(baseDirectory, unityResolveOptions.LockFile!).Result;

        // Every entry gets its node first, direct at depth 0, so that a child link always reaches
        // the entry's own node, the one that carries the entry's children.
        foreach (var (name, lockFileDependency) in lockFile)
        {
            var rootDependency = new ResolvedDependencyV2(
                Guid.NewGuid(),
                name,
                lockFileDependency.Version,
                lockFileDependency.Depth == 0,
                false,
                ResolvingModuleType.Unity);
            dependencies[rootDependency.Id.ToString()] = rootDependency;
            _resolutionService.AddDependency(rootDependency);
        }

        foreach (var (name, lockFileDependency) in lockFile)
        {
            // The key is built as name:version, which must match the string the first loop stored
            // for the same entry. For example, entry "com.a" at "1.0.0" is found under
            // "com.a:1.0.0".
            var rootDependency = dependencies[$"{name}:{lockFileDependency.Version}"];
            foreach (var (childName, childVersion) in lockFileDependency.Dependencies)
            {
                // A fresh candidate is built for each listed child and thrown away when a node
                // with the same key already exists.
                var childDependency = new ResolvedDependencyV2(
                    Guid.NewGuid(),
                    childName,
                    childVersion,
                    false,
                    false,
                    ResolvingModuleType.Unity);

                // A child already seen, as an entry or another child, reuses that instance so the
                // tree shares one node per key.
                if (dependencies.TryGetValue(childDependency.Id.ToString(), out var dependency))
                {
                    childDependency = dependency;
                }

                // A child whose version matches no entry keeps its new node here, so later
                // references to that same name and version share it. For example, entry "com.b" at
                // 1.2.0 is reused for a child "com.b":"1.2.0", but a child "com.b":"1.1.0" gets
                // its own node.
                dependencies[childDependency.Id.ToString()] = childDependency;
                // Links under the entry's own node from the first loop, so children hang off the
                // node that was registered with the service.
                _resolutionService.AddChildDependency(rootDependency, childDependency);
            }
        }

        SetFileResolution(relativeFilePath, DependencyResolverStatus.FullResults);
        return EndDependencyResolutionResult();
    }

    private async Task ProcessTransitiveDependencies(
        string baseDirectory,
        UnityResolveOptions unityResolveOptions,
        IDictionary<string, ResolvedDependencyV2> dependencies)
    {
        foreach (var manifestPath in unityResolveOptions.TransitiveManifestPaths)
        {
            // The name of the folder holding the file is used as the package name, e.g.
            // "Packages/com.x/package.json" gives "com.x".
            var packageName = _fileSystem.Path.GetFileName(_fileSystem.Path.GetDirectoryName(manifestPath))!;
            // The read starts before the parent check; when the folder name matches no entry in
            // the map, the loop moves on without awaiting it.
            var transitiveManifest = _client.ResolveTransitive(baseDirectory, manifestPath);
            // Looks up by bare name, matching the manifest path's keys. Children added by earlier
            // paths also count, so the order of TransitiveManifestPaths affects which links
            // appear.
            if (!dependencies.TryGetValue(packageName, out var parentDependency))
            {
                continue;
            }

            foreach (var (childName, childVersion) in await transitiveManifest)
            {
                // The first version seen for a name wins. If package A lists "com.c":"1.0" and
                // package B lists "com.c":"2.0", the 1.0 node is linked under both, unless the
                // manifest already named com.c.
                if (!dependencies.TryGetValue(childName, out var childDependency))
                {
                    childDependency = new ResolvedDependencyV2(
                        Guid.NewGuid(),
                        childName,
                        childVersion,
                        false,
                        false,
                        ResolvingModuleType.Unity);
                    // Stored by name so later bundled packages reuse this node. It is only
                    // registered through AddChildDependency, not AddDependency.
                    dependencies[childName] = childDependency;
                }

                _resolutionService.AddChildDependency(parentDependency, childDependency);
            }
        }
    }

    /// <summary>
    /// Sets the file, module type and status on the shared service for the result that the next End
    /// call produces.
    /// </summary>
    private void SetFileResolution(string fileName, DependencyResolverStatus status)
    {
        _resolutionService.SetPackageManagerFile(fileName);
        _resolutionService.SetResolvingModuleType(ResolvingModuleType.Unity);
        _resolutionService.SetDependencyResolverStatus(status);
    }

    /// <summary>
    /// ToArray materializes the service's result before returning, so callers get a fixed sequence.
    /// </summary>
    private IEnumerable<DependencyResolutionResult> EndDependencyResolutionResult()
    {
        return _scanArguments.ShouldUseNewTreeStructure
            ? _resolutionService.EndDependencyResolution().ToArray()
            : _resolutionService.EndDependencyResolutionOldTree().ToArray();
    }
}
