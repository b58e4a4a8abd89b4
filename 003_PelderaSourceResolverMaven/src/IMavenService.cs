/*
 * Contract for resolving Maven dependencies into a resolution service from options, a working
 * directory, a manifest path and a settings path. It returns a success flag.
 */
using System.Threading.Tasks;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Maven;

internal interface IMavenService
{
    Task<bool> TryResolveDependencies(IDependencyResolutionService dependencyResolutionService,
        MavenResolveOptions options,
        string workingDirectory, string relativeFilePath, string pathSettingsFile);
}
