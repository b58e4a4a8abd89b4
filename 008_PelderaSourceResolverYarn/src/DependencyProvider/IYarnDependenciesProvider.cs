/*
 * Declares one asynchronous operation that parses a directory's Yarn lockfile, given a dependency
 * resolution service and a dictionary of workspace files.
 */
using System.Threading.Tasks;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Yarn.DependencyProvider;

public interface IYarnDependenciesProvider
{
    public Task ParseYarnLockFile(
        IDependencyResolutionService dependencyResolutionService,
        string dirPath,
        IDictionary<string, string> workspaceFiles);
}
