using Peldera.Infra;
using Peldera.SourceResolver.Nuget.Models;

namespace Peldera.SourceResolver.Nuget.Services;

public interface INugetService
{
    /// <summary>
    /// The lock file model comes back wrapped in Maybe; the relative file path and the config path
    /// may both be null.
    /// </summary>
    Task<Maybe<ProjectLockFile>> ResolveDependencies(string baseDirectory, string? relativeFilePath,
        string? nugetConfigPath = null);

    /// <summary>
    /// Reports whether the CLI cannot resolve dependencies under the base directory.
    /// </summary>
    Task<bool> IsUnableToResolveThroughCli(string baseDirectory);
}
