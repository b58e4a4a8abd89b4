/*
 * Turns one workspace's package.json text into a dependency resolution result. Each dependencies
 * and devDependencies entry is looked up in the parsed yarn.lock by its name@range key and kept
 * with the locked version; entries with no lock entry are dropped. Packages reported as failed to
 * install are then appended to the matching list. Both lists go to the resolution service, which
 * builds the old or new tree depending on a scan argument. Any exception instead yields an emptied
 * result marked FailedToResolve, still tagged with the workspace file path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.Models.PackageJson;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Yarn.DependencyProvider;
using Newtonsoft.Json;

namespace Peldera.SourceResolver.Yarn.Services;

public sealed class WorkspaceManager : IWorkspaceManager
{
    private readonly IExtendedLogger _logger;
    private readonly IScanArguments _scanArguments;

    public WorkspaceManager(IScanArgumentsProvider scanArgumentsProvider, IExtendedLogger logger)
    {
        _logger = logger;
        // Scan arguments are captured once here; EndResolutionService reads the tree-structure
        // flag from this copy on every call.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public DependencyResolutionResult GetWorkspaceDependencies(IDependencyResolutionService dependencyResolutionService, IDictionary<string, YarnPackageLockDependency> yarnLock, string workspaceFilePath, string workspaceContent, IEnumerable<MissingPackage> failedToInstall = null)
    {
        try
        {
            var packageJsonDto = JsonConvert.DeserializeObject<PackageJsonDto>(workspaceContent);
            // The ?? [] gives an empty list when the manifest has no dependencies section or
            // deserializes to null. Example: "lodash": "^4.17.0" with a lock entry at
            // "lodash@^4.17.0" of version 4.17.21 yields ResolvedDependencyId("lodash",
            // "4.17.21"); a null from ResolvedDependency is filtered out.
            var dependencies = packageJsonDto?.Dependencies?.Select(d => ResolvedDependency(d, yarnLock)).Where(d => d is not null).ToList() ?? [];
            var devDependencies = packageJsonDto?.DevDependencies?.Select(d => ResolvedDependency(d, yarnLock)).Where(d => d is not null).ToList() ?? [];

            if (failedToInstall != null)
            {
                // Failed packages keep their own reported version, skip the lock lookup and are
                // added as they are, without checking the lists for an entry of the same name.
                AddMissingPackages(failedToInstall, dependencies, devDependencies);
            }

            var result = EndResolutionService(dependencyResolutionService, dependencies, devDependencies);
            // The file path is set on the returned result only after the service has produced it.
            result.PackageManagerFile = workspaceFilePath;
            return result;
        }
        catch (Exception ex)
        {
            _logger.Warning($"Fail to get workspace dependencies for: {workspaceFilePath}", ex);
            // The service is still ended so that a result object exists. Its dependencies are then
            // removed so that the failed workspace reports none.
            var result = EndResolutionService(dependencyResolutionService);
            result.RemoveAllDependencies();
            result.PackageManagerFile = workspaceFilePath;
            result.Message = "Fail to get workspace dependencies";
            result.DependencyResolverStatus = DependencyResolverStatus.FailedToResolve;

            return result;
        }
    }

    private static void AddMissingPackages(IEnumerable<MissingPackage> failedToInstall, ICollection<ResolvedDependencyId> dependencies, ICollection<ResolvedDependencyId> devDependencies)
    {
        foreach (var package in failedToInstall)
        {
            if (package.IsDev)
            {
                devDependencies.Add(new ResolvedDependencyId(package.Name, package.Version));
            }
            else
            {
                dependencies.Add(new ResolvedDependencyId(package.Name, package.Version));
            }
        }
    }

    /// <summary>
    /// Both lists default to null; the failure path calls this with neither.
    /// </summary>
    private DependencyResolutionResult EndResolutionService(IDependencyResolutionService dependencyResolutionService, IEnumerable<ResolvedDependencyId> dependencies = null, IEnumerable<ResolvedDependencyId> devDependencies = null)
    {
        if (!_scanArguments.ShouldUseNewTreeStructure)
        {
            return dependencyResolutionService.EndDependencyResolutionOldTree(dependencies, devDependencies);
        }

        return dependencyResolutionService.EndDependencyResolution(dependencies, devDependencies);
    }

    /// <summary>
    /// Lockfile keys look like "lodash@^4.17.0" or list several specifiers; the entry that lists
    /// name@range is used. The resolved version comes from the lock entry, not from the range in
    /// the manifest.
    /// </summary>
    private ResolvedDependencyId ResolvedDependency(KeyValuePair<string, string> dependency, IDictionary<string, YarnPackageLockDependency> yarnLock)
    {
        var (name, version) = dependency;
        var id = $"{name}@{version}";

        // A null Value means no lock entry matched the name@range key. GetWorkspaceDependencies
        // then drops the dependency.
        var dp = YarnDependenciesProvider.FindLockEntry(yarnLock, id).Value;
        if (dp is null)
        {
            return null;
        }

        return new ResolvedDependencyId(name, dp.Version);
    }
}
