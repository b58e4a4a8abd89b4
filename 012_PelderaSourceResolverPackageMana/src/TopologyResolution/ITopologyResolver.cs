/*
 * Contract that asynchronously resolves a topology under a base directory with the given options.
 */
using System.Threading.Tasks;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.PackageManagersDomain.TopologyResolution;

public interface ITopologyResolver
{
    Task<TopologyResult> ResolveTopology(ITopologyResolveOptions resolveOptions, string baseDirectory);
}
