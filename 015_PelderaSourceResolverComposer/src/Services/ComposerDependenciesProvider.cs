/*
 * Turns one Composer tree root into resolved dependency nodes, walking its children depth-first
 * and registering each node and parent-child link with the resolution service. Versions come from
 * the flat list of all installed packages. A package is marked as dev when the production-only
 * list lacks its name. The caller's dictionary, keyed by resolved dependency id, is shared across
 * roots and records what has already been added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldera.Infra;
using Peldera.SourceResolver.Composer.Models;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.Services;

namespace Peldera.SourceResolver.Composer.Services;

public sealed class ComposerDependenciesProvider : IComposerDependenciesProvider
{
    public void ResolveDependency(
        ComposerDependency dependency,
        ComposerCommandResults composerCommandResults,
        IDependencyResolutionService dependencyResolutionService,
        IDictionary<ResolvedDependencyId, ResolvedDependencyV2> extractedDependencies)
    {
        ExtractDependenciesRecursive(dependency, composerCommandResults, dependencyResolutionService, extractedDependencies);
    }

    private static ResolvedDependencyV2? ExtractDependenciesRecursive(ComposerDependency dependency,
        ComposerCommandResults composerCommandResults,
        IDependencyResolutionService dependencyResolutionService, IDictionary<ResolvedDependencyId, ResolvedDependencyV2> extractedDependencies, bool isDirect = true)
    {
        // A tree entry whose name is not in the installed list returns null, so its whole subtree
        // is dropped.
        if (composerCommandResults.AllDependencies.All(c => c.Name != dependency.Name))
        {
            return null;
        }

        var installedDependency = composerCommandResults.AllDependencies.First(c => c.Name == dependency.Name);
        // For example, a package present in the full list but missing from the `--no-dev` list is
        // flagged as development.
        var isDevDependency = !composerCommandResults.ProdDependencies.Any(c => c.Name == dependency.Name);

        // Each visit creates a new node with a fresh Guid, so a package reached through two
        // parents produces two node objects.
        var resolvedDependency = CreateDependency(Guid.NewGuid(), dependency.Name, installedDependency.Version, isDirect, isDevDependency);
        var childrenDependencies = new List<ResolvedDependencyV2>();

        // A child link is recorded by name and installed version before recursing. The link
        // therefore stays even when the recursive call returns null for an already-extracted leaf.
        // Children missing from the installed list get no link at all.
        foreach (var childDependency in dependency.Dependencies)
        {
            var installedChildDependency = composerCommandResults.AllDependencies.FirstOrDefault(c => c.Name == childDependency.Name);
            if (installedChildDependency is not  null)
            {
                resolvedDependency.Children.Add(new ChildDependencyId(childDependency.Name, installedChildDependency.Version));
                // Recursive calls pass isDirect as false, so only the roots passed to
                // ResolveDependency are marked direct.
                var childResolvedDependency = ExtractDependenciesRecursive(childDependency, composerCommandResults, dependencyResolutionService, extractedDependencies, false);
                if (childResolvedDependency != null)
                {
                    childrenDependencies.Add(childResolvedDependency);
                }
            }
        }

        // A repeated id is skipped only when it has no tree children. A repeat with children is
        // added again and overwrites its dictionary entry.
        if (extractedDependencies.ContainsKey(resolvedDependency.Id) && dependency.Dependencies.None())
        {
            return null;
        }

        dependencyResolutionService.AddDependency(resolvedDependency);
        extractedDependencies[resolvedDependency.Id] = resolvedDependency;
        // Child links are registered after the parent is added, and only for children that were
        // added during this visit.
        AddChildren(dependencyResolutionService, resolvedDependency, childrenDependencies);

        return resolvedDependency;
    }

    private static void AddChildren(
        IDependencyResolutionService dependencyResolutionService,
        ResolvedDependencyV2 parent,
        IEnumerable<ResolvedDependencyV2> children)
    {
        foreach (var child in children)
        {
            dependencyResolutionService.AddChildDependency(parent, child);
        }
    }

    private static ResolvedDependencyV2 CreateDependency(
        Guid nodeId,
        string name,
        string version,
        bool isDirect,
        bool isDevelopment)
    {
        return new ResolvedDependencyV2(
            nodeId,
            name,
            version,
            isDirect,
            isDevelopment,
            ResolvingModuleType.Composer);
    }
}
