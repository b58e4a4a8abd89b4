/*
 * Contract for running a CLI command in a working directory with optional environment variables,
 * and for checking whether Maven and its native resolver tool are available.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.CommandExecution;

namespace Peldera.SourceResolver.Maven.CommandExecutor;

internal interface IMavenCommandExecutor
{
    Task<CommandResult> InvokeCliService(string workingDirectory, string command,
        IDictionary<string, string> environmentVariables = null);

    Task<bool> IsMavenInstalled();

    Task<bool> IsNativeMavenApiInstalled();
}
