using System;
using System.Collections.Generic;
using System.Linq;
using Peldera.Infra;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

/// <summary>
/// Key and cloning helpers for resolved dependencies, used where two nodes with the same
/// content but different node ids must compare alike.
/// </summary>
public static class ResolvedDependencyV2Extensions
{
    /// <summary>
    /// Node id is left out on purpose, so copies made by CloneDependency get the same key as their
    /// source. The key holds the values themselves, not a hash of them, so two different
    /// dependencies do not share it.
    /// </summary>
    public static string GetKeyIgnoringNodeId(this ResolvedDependencyV2 item)
    {
        Ensure.NotNull(nameof(item), item);

        var key = new List<object?>();
        key.Add(item.Id.Name);
        key.Add(item.Id.Version);
        key.Add(item.IsDirect);
        key.Add(item.IsDevelopment);
        key.Add(item.IsPluginDependency);
        key.Add(item.IsTestDependency);
        key.Add(item.ResolvingModuleType);

        key.Add(item.AdditionalData?.ArtifactId);
        key.Add(item.AdditionalData?.GroupId);
        key.Add(item.AdditionalData?.ResolvedUrl);
        // The count keeps the frameworks apart from the children that follow them.
        key.Add(item.TargetFrameworks.EmptyIfNull().Count());
        foreach (var targetFramework in item.TargetFrameworks.EmptyIfNull())
        {
            key.Add(targetFramework);
        }

        // Children are sorted by their "name:version" text so that child order does not change the
        // key.
        foreach (var childDependencyId in item.Children.EmptyIfNull().OrderBy(p => p.ToString()))
        {
            key.Add(childDependencyId.Name);
            key.Add(childDependencyId.Version);
        }

        return string.Join('\0', key);
    }

    /// <summary>
    /// Builds a copy under a new node id with fresh ChildDependencyId objects; TargetFrameworks and
    /// AdditionalData are passed by reference, not copied.
    /// </summary>
    public static ResolvedDependencyV2 CloneDependency(this ResolvedDependencyV2 dependency, Guid nodeId)
    {
        // Throws if Children is null, unlike the hash method, which treats null as empty.
        var copiedChildren = dependency.Children
            .Select(child => new ChildDependencyId(child.Name, child.Version))
            .ToList();

        var copy = new ResolvedDependencyV2(nodeId, dependency.Id.Name, dependency.Id.Version, dependency.IsDirect,
            dependency.IsDevelopment, dependency.ResolvingModuleType, dependency.IsPluginDependency,
            dependency.IsTestDependency, dependency.AdditionalData, copiedChildren, dependency.TargetFrameworks, dependency.PotentialPrivate, dependency.IsNpmVerified);

        return copy;
    }
}
