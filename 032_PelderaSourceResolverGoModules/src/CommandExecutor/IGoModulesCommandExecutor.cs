/*
 * Contract for running Go module commands in a working directory, returning raw command results
 * for graph building and the fallback.
 */
using JetBrains.Annotations;
using Peldera.SourceResolver.CommandExecution;

namespace Peldera.SourceResolver.GoModules.CommandExecutor;

[PublicAPI]
public interface IGoModulesCommandExecutor
{
    Task<bool> IsGoModulesInstalled();

    Task GenerateGoSum(string workingDirectory);

    Task<CommandResult> GenerateGraph(string workingDirectory, bool throwOnError = false);

    Task<CommandResult> InstallDependency(string workingDirectory, string name, string version);
}
