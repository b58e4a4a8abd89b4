/*
 * Routes Maven CLI calls through the shared command executor and tags each request with the Maven
 * execution environment. Each availability check runs a version command and reports only whether
 * it succeeded, so no output is parsed.
 */
using System.Collections.Generic;
using Peldera.SourceResolver.CommandExecution;
using System.Threading.Tasks;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.Maven.CommandExecutor;

internal sealed class MavenCommandExecutor : IMavenCommandExecutor
{
    private readonly ICommandExecutor _commandExecutor;

    /// <summary>
    /// Used only as a probe: IsCommandSuccessfullyExecuted gives the answer and the printed version
    /// is ignored.
    /// </summary>
    private const string CheckMavenInstallCommand = @"mvn --version";
    private const string CheckMavenResolverInstallCommand = @"maven-resolver version";

    public MavenCommandExecutor(ICommandExecutor commandExecutor)
    {
        _commandExecutor = commandExecutor;
    }

    public Task<CommandResult> InvokeCliService(string workingDirectory, string command,
        IDictionary<string, string> environmentVariables = null)
    {
        // The working directory, command and variables pass straight through, and a null variables
        // dictionary is forwarded as null.
        return _commandExecutor.ExecuteCommand(new CommandRequest(
            workingDirectory, command, environmentVariables,
            ExecutionEnvironment.Maven));
    }

    public Task<bool> IsMavenInstalled()
    {
        return _commandExecutor.IsCommandSuccessfullyExecuted(new CommandRequest(CheckMavenInstallCommand,
            ExecutionEnvironment.Maven));
    }

    public Task<bool> IsNativeMavenApiInstalled()
    {
        return _commandExecutor.IsCommandSuccessfullyExecuted(new CommandRequest(CheckMavenResolverInstallCommand,
            ExecutionEnvironment.Maven));
    }
}
