/*
 * Declares the asynchronous Yarn operations the resolver needs: installing dependencies, checking
 * that Yarn is installed, clearing the cache and reading the Yarn or npm registry in use.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.Yarn.Services;

public interface IYarnCommandExecutor
{
    public Task InstallYarnDependencies(string dirPath, bool ignoreDevDependencies = false);
    public Task<bool> IsInstalled();
    public Task CleanYarnCache(string workingDirectory);

    public Task<string> GetYarnRegistryInUse(string workingDirectory);
    public Task<string> GetNpmRegistryInUse(string dirPath);

    Task<IEnumerable<MissingPackage>> InstallMainFileDependencies(
        string workingDirectory,
        string originalFileContent,
        bool ignoreDevDependencies,
        bool useDefaultRegistry);

    /// <summary>
    /// Workspace counterpart of InstallMainFileDependencies, returning missing packages in a
    /// string-keyed dictionary rather than as a single list.
    /// </summary>
    Task<IDictionary<string, IEnumerable<MissingPackage>>> InstallWorkspacesFilesDependencies(
        string workingDirectory,
        IDictionary<string, string> workspacesFiles,
        bool ignoreDevDependencies,
        bool useDefaultRegistry);
}
