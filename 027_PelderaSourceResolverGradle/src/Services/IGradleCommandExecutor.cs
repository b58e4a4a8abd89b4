using System.Threading.Tasks;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Gradle.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Gradle.Services;

/// <summary>
/// Gradle executor. creates a gradle commands and executes it.
/// </summary>
public interface IGradleCommandExecutor
{
    /// <summary>
    /// Checks if Gradle is installed.
    /// </summary>
    /// <returns>if Gradle installed on the machine</returns>
    Task<GradleInstallationStatus> IsGradleInstalled(string workingDirectory, bool useWrapper);

    /// <summary>
    /// Executes `gradle dependencies` command and parses the output into the deps tree.
    /// </summary>
    /// <returns>dependency tree</returns>
    Task<DependencyServiceResolutionResult<IGradleTextTreeRow>> RunGradleDependenciesCommand(
        string workingDirectory, string command, bool ignoreFailedDependencies);

    /// <summary>
    /// Runs a raw command in the working directory and returns its result unparsed.
    /// </summary>
    Task<CommandResult> ExecuteCommand(string workingDirectory, string command);
}
