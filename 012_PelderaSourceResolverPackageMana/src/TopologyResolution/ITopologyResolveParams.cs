/*
 * Pairs a topology file's relative path with the options for resolving it.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.TopologyResolution;

public interface ITopologyResolveParams
{
    string TopologyFileRelativePath { get; }
    ITopologyResolveOptions ResolveOptions { get; }
}
