using System;
using System.Linq;
using Peldera.Infra;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

/// <summary>
/// Hashing and cloning helpers for resolved dependencies, used where two nodes with the same
/// content but different node ids must compare alike.
/// </summary>
public static class ResolvedDependencyV2Extensions
{
    /// <summary>
    /// Node id is left out on purpose, so copies made by CloneDependency hash the same as their
    /// source.
    /// </summary>
    public static int GetHashCodeIgnoringNodeId(this ResolvedDependencyV2 item)
    {
        Ensure.NotNull(nameof(item), item);

        var hashCode = new HashCode();
        hashCode.Add(item.Id.Name);
        hashCode.Add(item.Id.Version);
        hashCode.Add(item.IsDirect);
        hashCode.Add(item.IsDevelopment);
        hashCode.Add(item.IsPluginDependency);
        hashCode.Add(item.IsTestDependency);
        hashCode.Add(item.ResolvingModuleType);

        // AdditionalData is hashed by its own GetHashCode, so two equal-content objects of a
        // reference type may still hash apart.
        hashCode.Add(item.AdditionalData);
        foreach (var targetFramework in item.TargetFrameworks.EmptyIfNull())
        {
            hashCode.Add(targetFramework);
        }

        // Children are sorted by their "name:version" text so that child order does not change the
        // hash.
        foreach (var childDependencyId in item.Children.EmptyIfNull().OrderBy(p => p.ToString()))
        {
            hashCode.Add(childDependencyId.Name);
            hashCode.Add(childDependencyId.Version);
        }

        return hashCode.ToHashCode();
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
