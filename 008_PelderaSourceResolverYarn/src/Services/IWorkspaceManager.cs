using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Yarn.DependencyProvider;

namespace Peldera.SourceResolver.Yarn.Services;

/// <summary>
/// The lock dictionary is shared across workspaces, so implementations should read it without
/// changing it.
/// </summary>
public interface IWorkspaceManager
{
    /// <summary>
    /// Constructs dependency resolution for a specified Yarn workspace.
    /// </summary>
    /// <param name="dependencyResolutionService">A service to get source code</param>
    /// <param name="yarnLock">A dictionary mapping dependency keys to their Yarn package lock details.</param>
    /// <param name="workspaceFilePath">The file path to the workspace configuration file.</param>
    /// <param name="workspaceContent">The content of the workspace configuration file as a string.</param>
    /// <param name="failedToInstall">Optional parameter that specifies a collection of packages that failed to install.</param>
    /// <returns>A <see cref="DependencyResolutionResult"/> object containing the resolution result.</returns>
    public DependencyResolutionResult GetWorkspaceDependencies(
        IDependencyResolutionService dependencyResolutionService,
        IDictionary<string, YarnPackageLockDependency> yarnLock,
        string workspaceFilePath,
        string workspaceContent,
        IEnumerable<MissingPackage> failedToInstall = null);
}
