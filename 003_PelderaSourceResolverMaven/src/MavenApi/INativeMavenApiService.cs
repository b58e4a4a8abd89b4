/*
 * Contract for native Maven API resolution that writes its results into a resolution service.
 * ignorePrivateRepos defaults to false and the module type defaults to Maven.
 */
using System.Threading.Tasks;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Maven.MavenApi;

public interface INativeMavenApiService
{
    Task TryResolvePartialResults(IDependencyResolutionService dependencyResolutionService, string baseDirectory, string manifestRelativePath, bool ignorePrivateRepos = false,
        ResolvingModuleType resolvingModuleType = ResolvingModuleType.Maven);
}
