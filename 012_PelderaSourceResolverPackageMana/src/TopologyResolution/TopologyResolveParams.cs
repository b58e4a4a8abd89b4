/*
 * Carries the topology file's relative path and the resolve options. Both are fixed at
 * construction and exposed read-only.
 */
using System.Diagnostics.CodeAnalysis;

namespace Peldera.SourceResolver.PackageManagersDomain.TopologyResolution
{
    [ExcludeFromCodeCoverage]
    public sealed class TopologyResolveParams : ITopologyResolveParams
    {
        public string TopologyFileRelativePath { get; }

        public ITopologyResolveOptions ResolveOptions { get; }

        public TopologyResolveParams(string topologyFileRelativePath, ITopologyResolveOptions resolveOptions)
        {
            TopologyFileRelativePath = topologyFileRelativePath;
            ResolveOptions = resolveOptions;
        }
    }
}
