/*
 * Names the topology resolver to use and a topology type.
 */
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.PackageManagersDomain.TopologyResolution;

public interface ITopologyResolveOptions
{
    string TopologyResolver { get; }
    TopologyType TopologyType { get; }
}
