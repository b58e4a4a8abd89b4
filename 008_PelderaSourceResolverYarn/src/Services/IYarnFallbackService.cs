/*
 * Declares an asynchronous fallback over a manifest path and its workspace files, returning
 * missing packages in a string-keyed dictionary; ignoreDevDependencies defaults to false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.Yarn.Services;

public interface IYarnFallbackService
{
    public Task<IDictionary<string, IEnumerable<MissingPackage>>> ApplyFallbackSystem(
        string workingDirectory,
        string packageJsonFilePath,
        IDictionary<string, string> workspacesFiles,
        bool ignoreDevDependencies = false);
}
