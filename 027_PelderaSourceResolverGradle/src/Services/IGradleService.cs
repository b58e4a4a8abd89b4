/*
 * Contract for working with Gradle in a working directory. It checks the installation, resolves
 * dependencies for the whole project or for one module into text tree rows, gets a build file and
 * lists projects, each optionally through the wrapper.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.Gradle.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Gradle.Services;

public interface IGradleService
{
    /// <summary>
    /// Verifies that Gradle is installed.
    /// </summary>
    /// <returns>Gradle installation status</returns>
    Task<GradleInstallationStatus> IsInstalled(string workingDirectory, bool useWrapper);

    /// <summary>
    /// Resolves dependencies. Uses the `dependencies` gradle command.
    /// </summary>
    Task<DependencyServiceResolutionResult<IGradleTextTreeRow>> ResolveDependencies(string workingDirectory, bool ignoreFailedDependencies, bool useWrapper = false);

    /// <summary>
    /// Module-scoped variant of ResolveDependencies; useWrapper also defaults to false here.
    /// </summary>
    Task<DependencyServiceResolutionResult<IGradleTextTreeRow>> ResolveModuleDependencies(string workingDirectory,
        string moduleName, bool ignoreFailedDependencies, bool useWrapper = false);

    Task<string> GetBuildFile(string workingDirectory, string projectDirectory, string moduleName, bool useWrapper = false);

    Task<IEnumerable<string>> GetGradleProjects(string workingDirectory, bool useWrapper = false);
}
