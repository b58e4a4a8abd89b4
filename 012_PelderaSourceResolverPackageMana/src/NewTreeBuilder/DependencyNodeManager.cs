/*
 * Builds a deduplicated dependency graph in which each distinct dependency, compared by
 * GetKeyIgnoringNodeId, owns one DependencyNode with its own Guid, and each edge is a child NodeId
 * stored in the parent's Children set. Callers register nodes with AddNode and link them with
 * AddChildDependency, which also registers a missing child but never a missing parent.
 * MarkDependenciesAsDirect can later promote matching nodes, merging any that become equivalent,
 * and GetClonedDependencies returns a copy keyed by NodeId. All state lives in the single
 * key-to-node dictionary, which CleanData resets.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

/// <summary>
/// One graph vertex: its own copy of the dependency plus the NodeIds of its children, so edges
/// point by id rather than by object reference.
/// </summary>
public sealed class DependencyNode
{
    public ResolvedDependencyV2 ResolvedDependency { get; }
    public HashSet<Guid> Children { get; }

    public DependencyNode(ResolvedDependencyV2 resolvedDependency)
    {
        // Each new node gets a fresh NodeId; equivalence between nodes is decided by the key that
        // ignores NodeId.
        var clonedDependency = resolvedDependency.CloneDependency(Guid.NewGuid());

        ResolvedDependency = clonedDependency;
        Children = new HashSet<Guid>();
    }

    /// <summary>
    /// Copy constructor behind Clone: it keeps the same NodeId so ids held in Children still
    /// resolve among the copies, and it gives the copy a separate Children set so edits to it leave
    /// the original untouched.
    /// </summary>
    private DependencyNode(DependencyNode dependencyNode)
    {
        ResolvedDependency = dependencyNode.GetResolvedDependencyClone();
        Children = dependencyNode.GetChildrenClone();
    }

    private ResolvedDependencyV2 GetResolvedDependencyClone()
    {
        var resolvedDependencyClone = ResolvedDependency.CloneDependency(ResolvedDependency.Id.NodeId);

        return resolvedDependencyClone;
    }

    private HashSet<Guid> GetChildrenClone()
    {
        return new HashSet<Guid>(Children);
    }

    public DependencyNode Clone()
    {
        return new DependencyNode(this);
    }
}

/// <summary>
/// Deduplicates nodes by GetKeyIgnoringNodeId, so two dependencies that differ only in NodeId
/// share one node and one id.
/// </summary>
public sealed class DependencyNodeManager : IDependencyNodeManager
{
    /// <summary>
    /// Each value's NodeId is the id handed back to callers for that key, and nodes refer to one
    /// another only through these ids.
    /// </summary>
    private Dictionary<string, DependencyNode> _dependencyNodes;

    public DependencyNodeManager()
    {
        _dependencyNodes = new Dictionary<string, DependencyNode>();
    }

    /// <summary>
    /// The map is replaced rather than cleared, so ids handed out earlier no longer resolve here.
    /// </summary>
    public void CleanData()
    {
        _dependencyNodes = new Dictionary<string, DependencyNode>();
    }

    /// <summary>
    /// A repeated add returns the id already assigned instead of creating a node: adding one
    /// package twice, with NodeIds A and then B, returns the same fresh id C both times, and
    /// neither A nor B is stored.
    /// </summary>
    public Guid AddNode(ResolvedDependencyV2 dependency)
    {
        var key = dependency.GetKeyIgnoringNodeId();
        if (_dependencyNodes.TryGetValue(key, out var existingDependency))
        {
            return existingDependency.ResolvedDependency.Id.NodeId;
        }

        return AddNode(key, dependency);
    }

    private Guid AddNode(string key, ResolvedDependencyV2 dependency)
    {
        var newDependency = new DependencyNode(dependency);

        _dependencyNodes.Add(key, newDependency);

        return newDependency.ResolvedDependency.Id.NodeId;
    }

    /// <summary>
    /// If the parent was never added, the call does nothing and does not register the child either.
    /// Because Children is a set, linking the same pair twice leaves a single edge.
    /// </summary>
    public void AddChildDependency(ResolvedDependencyV2 parentDependency, ResolvedDependencyV2 childDependency)
    {
        var parentKey = parentDependency.GetKeyIgnoringNodeId();
        var childrenKey = childDependency.GetKeyIgnoringNodeId();
        if (!_dependencyNodes.TryGetValue(parentKey, out var parentNode))
            return;

        if (_dependencyNodes.TryGetValue(childrenKey, out var childNode))
        {
            parentNode.Children.Add(childNode.ResolvedDependency.Id.NodeId);
        }
        else
        {
            var childNodeId = AddNode(childrenKey, childDependency);
            parentNode.Children.Add(childNodeId);
        }
    }

    public bool ContainEquivalentOfDependency(ResolvedDependencyV2 dependency)
    {
        var key = dependency.GetKeyIgnoringNodeId();

        return _dependencyNodes.ContainsKey(key);
    }

    /// <summary>
    /// Scans every node linearly and matches only the exact Name together with both flags; no other
    /// field is compared.
    /// </summary>
    public bool ContainsDependency(string packageName, bool isDirect, bool isDev)
    {
        var contains = _dependencyNodes.Values.Any(p => p.ResolvedDependency.IsDirect == isDirect &&
                                                        p.ResolvedDependency.IsDevelopment == isDev &&
                                                        p.ResolvedDependency.Id.Name == packageName);
        return contains;
    }

    public bool ContainsAnyDirectDependency()
    {
        var contains = _dependencyNodes.Values.Any(p => p.ResolvedDependency.IsDirect);

        return contains;
    }

    public bool ContainsAnyDependency()
    {
        return _dependencyNodes.Values.Any();
    }

    /// <summary>
    /// Each call builds a new snapshot, so changes to the returned nodes or their Children sets do
    /// not reach the manager.
    /// </summary>
    public IDictionary<Guid, DependencyNode> GetClonedDependencies()
    {
        var dependencies = new Dictionary<Guid, DependencyNode>();
        // Results are keyed by NodeId rather than by content key, matching the ids stored in Children.
        foreach (var (_, dependencyNode) in _dependencyNodes)
        {
            dependencies.Add(dependencyNode.ResolvedDependency.Id.NodeId, dependencyNode.Clone());
        }

        return dependencies;
    }

    public void MarkDependenciesAsDirect(Func<ResolvedDependency, bool> isDirectDependency)
    {
        // ToList collects the matches first, because the loop removes and adds dictionary entries,
        // and changing the dictionary during a live enumeration of Values would throw.
        foreach (var dependencyNode in _dependencyNodes.Values.Where(dependencyNode =>
                     isDirectDependency(dependencyNode.ResolvedDependency)).ToList())
        {
            // The key must be taken before IsDirect changes, since the flag affects the key and
            // the old entry could not be found afterwards.
            var oldKey = dependencyNode.ResolvedDependency.GetKeyIgnoringNodeId();

            dependencyNode.ResolvedDependency.IsDirect = true;

            var newKey = dependencyNode.ResolvedDependency.GetKeyIgnoringNodeId();

            _dependencyNodes.Remove(oldKey);
            // TryAdd keeps an existing node with the new key, so a node that becomes equivalent
            // to another is dropped from the map.
            if (!_dependencyNodes.TryAdd(newKey, dependencyNode))
            {
                // The surviving node takes over the dropped node's children, and every edge to the
                // dropped id is redirected. For example, a parent that listed old id X lists the
                // surviving id Y instead.
                var existingNode = _dependencyNodes[newKey];
                var oldNodeId = dependencyNode.ResolvedDependency.Id.NodeId;
                var newNodeId = existingNode.ResolvedDependency.Id.NodeId;
                existingNode.Children.UnionWith(dependencyNode.Children);
                foreach (var node in _dependencyNodes.Values)
                {
                    if (node.Children.Remove(oldNodeId))
                        node.Children.Add(newNodeId);
                }
            }
        }
    }
}
