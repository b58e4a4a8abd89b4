/*
 * A Package that also carries a node id, so the same name and version can appear as separate nodes
 * in a dependency graph.
 */
using Peldera.Infra;
using Newtonsoft.Json;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

public sealed class ResolvedDependencyId : Package
{
    public Guid NodeId { get; }

    [JsonConstructor]
    public ResolvedDependencyId(string name, string version, Guid nodeId = default) : base(name, version)
    {
        // A missing or Guid.Empty node id is replaced with a fresh random one, so two ids built
        // this way with equal name and version are still unequal.
        NodeId = nodeId == Guid.Empty ? Guid.NewGuid() : nodeId;
    }

    public ResolvedDependencyId(Guid nodeId, string name, string version) : base(name, version)
    {
        Ensure.NotNull(nameof(nodeId), nodeId);

        NodeId = nodeId;
    }

    public bool Equals(ResolvedDependencyId other)
    {
        // All three parts must match; ToString leaves out the node id, so distinct nodes can print
        // the same.
        return Name.Equals(other.Name) && string.Equals(Version, other.Version) && NodeId.Equals(other.NodeId);
    }

    public override bool Equals(object? obj)
    {
        return obj is ResolvedDependencyId other && Equals(other);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(NodeId, Name, Version);
    }

    public override string ToString()
    {
        return $"{Name}:{Version}";
    }
}
