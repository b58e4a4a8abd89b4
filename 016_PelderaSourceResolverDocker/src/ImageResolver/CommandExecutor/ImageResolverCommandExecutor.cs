/*
 * Runs image-resolver CLI commands through the shared command executor in the Docker execution
 * environment. InvokeCli passes the given command text unchanged and adds Docker Hub credentials
 * from configuration as environment variables. The presence check runs the generator's executable
 * path and reports whether that run succeeded.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Docker.ImageResolver.CommandGenerator;

namespace Peldera.SourceResolver.Docker.ImageResolver.CommandExecutor;

public class ImageResolverCommandExecutor : IImageResolverCommandExecutor
{
    private readonly ICommandExecutor _commandExecutor;
    private readonly IImageResolverCommandGenerator _imageResolverCommandGenerator;
    private readonly IImageResolverConfiguration _imageResolverConfiguration;

    public ImageResolverCommandExecutor(
        ICommandExecutor commandExecutor,
        IImageResolverCommandGenerator imageResolverCommandGenerator,
        IImageResolverConfiguration imageResolverConfiguration)
    {
        _commandExecutor = commandExecutor;
        _imageResolverCommandGenerator = imageResolverCommandGenerator;
        _imageResolverConfiguration = imageResolverConfiguration;
    }

    public Task<CommandResult> InvokeCli(string command)
    {
        var environmentVariables = new Dictionary<string, string>();

        // Credentials are added only as a pair: if either the username or the token is null, empty
        // or whitespace, neither is added and the command runs with an empty variable dictionary.
        if (!string.IsNullOrWhiteSpace(_imageResolverConfiguration.DockerhubUsername) &&
            !string.IsNullOrWhiteSpace(_imageResolverConfiguration.DockerhubToken))
        {
            environmentVariables.Add("DockerhubUsername", _imageResolverConfiguration.DockerhubUsername);
            environmentVariables.Add("DockerhubToken", _imageResolverConfiguration.DockerhubToken);
        }

        return _commandExecutor.ExecuteCommand(new CommandRequest(string.Empty, command, environmentVariables,
            ExecutionEnvironment.Docker));
    }

    /// <summary>
    /// Only the executable path is sent, with no arguments, so the result is whether that bare
    /// invocation succeeds.
    /// </summary>
    public Task<bool> IsImageResolverCliExists()
    {
        return _commandExecutor.IsCommandSuccessfullyExecuted(
            new CommandRequest(_imageResolverCommandGenerator.ExecutablePath, ExecutionEnvironment.Docker));
    }
}
