/*
 * Project identity extended with a node GUID; two ids are equal only when name and node id both
 * match, and the hash combines the same two values.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Peldera.Infra;
using Newtonsoft.Json;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.TopologyScan;

[ExcludeFromCodeCoverage]
public sealed class TopologyProjectDependencyId : Project
{
    public Guid NodeId { get; }

    [JsonConstructor]
    public TopologyProjectDependencyId(string name, string version, Guid nodeId = default) : base(name)
    {
        // An empty or omitted node id is replaced by a new GUID, so two ids built from the same
        // name without a node id never compare equal.
        NodeId = nodeId == Guid.Empty ? Guid.NewGuid() : nodeId;
    }

    public TopologyProjectDependencyId(Guid nodeId, string name) : base(name)
    {
        Ensure.NotNull(nameof(nodeId), nodeId);
        NodeId = nodeId;
    }

    public bool Equals(TopologyProjectDependencyId other)
    {
        return Name.Equals(other.Name) && NodeId.Equals(other.NodeId);
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(this, obj))
            return true;

        return obj is TopologyProjectDependencyId other && Equals(other);
    }

    public override int GetHashCode() => HashCode.Combine(NodeId, Name);
    public override string ToString() => Name ?? "";
}
