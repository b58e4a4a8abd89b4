/*
 * Contract for a store of dependency nodes keyed by Guid. Nodes are added and linked parent to
 * child, and they can be queried for an equivalent or by name and by direct and dev flags. A
 * predicate can mark nodes as direct, and the nodes are returned as a cloned dictionary. CleanData
 * empties the store.
 */
using System;
using System.Collections.Generic;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

public interface IDependencyNodeManager
{
    void CleanData();
        
    Guid AddNode(ResolvedDependencyV2 dependency);
    void AddChildDependency(ResolvedDependencyV2 parentDependency, ResolvedDependencyV2 childDependency);
    bool ContainEquivalentOfDependency(ResolvedDependencyV2 dependency);
        
    bool ContainsDependency(string packageName, bool isDirect, bool isDev);
    bool ContainsAnyDirectDependency();
    bool ContainsAnyDependency();
    IDictionary<Guid, DependencyNode> GetClonedDependencies();
        
    void MarkDependenciesAsDirect(Func<ResolvedDependency, bool> isDirectDependency);
}
