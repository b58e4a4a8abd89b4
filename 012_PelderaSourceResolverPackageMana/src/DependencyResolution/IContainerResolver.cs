/*
 * Contract for resolving container images under a base directory, with the given options, into one
 * container resolution result.
 */
using System.Threading.Tasks;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.ContainerScan;

namespace Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

public interface IContainerResolver
{
    public Task<ContainerResolutionResult> ResolveContainers(string baseDirectory, ResolveOptions resolveOptions);
}
