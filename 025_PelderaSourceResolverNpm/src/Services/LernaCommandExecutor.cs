/*
 * Runs lerna through the shared command executor in the npm 7 environment. It provides a version
 * probe and a bootstrap step. Bootstrap builds its command from the hoist flag and any extra lerna
 * arguments in the scan arguments, logs it, and throws InstallDependenciesFailureException
 * carrying npm's output and error when the exit code counts as failure.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;

namespace Peldera.SourceResolver.Npm.Services;

public sealed class LernaCommandExecutor : ILernaCommandExecutor
{
    private const string LernaPath = "lerna";
    private readonly ICommandExecutor _commandExecutor;
    private readonly IScanArguments _scanArguments;
    private readonly IExtendedLogger _logger;

    public LernaCommandExecutor(ICommandExecutor commandExecutor, IScanArgumentsProvider scanArgumentsProvider, IExtendedLogger logger)
    {
        _commandExecutor = commandExecutor;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _logger = logger;
    }

    /// <inheritdoc cref="ILernaCommandExecutor.IsInstalled"/>
    public Task<bool> IsInstalled()
    {
        // Treats a successful "lerna -v" as proof that lerna is installed. No working directory is
        // passed.
        return _commandExecutor.IsCommandSuccessfullyExecuted(new CommandRequest($"{LernaPath} -v",
            ExecutionEnvironment.Npm7));
    }

    /// <inheritdoc cref="ILernaCommandExecutor.RunBootstrapCommand"/>
    public async Task RunBootstrapCommand(string workingDirectory, bool useHoistFlag)
    {
        // When no extra lerna arguments exist, the value is null and interpolates as empty,
        // leaving a trailing space, for example "lerna bootstrap --hoist ".
        _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.LERNA, out var additionalArguments);

        var hoist = useHoistFlag ? $"{LernaPath} bootstrap --hoist" : $"{LernaPath} bootstrap";
        var installCommand = $"{hoist} {additionalArguments}";
        _logger.PackageManagerExecutingCommand(DependencyType.LERNA.ToString(),
            installCommand, workingDirectory);
        var installationCommandResult =
            await _commandExecutor.ExecuteCommand(new CommandRequest(workingDirectory, installCommand,
                ExecutionEnvironment.Npm7));

        // Exit codes 0 and -1 both pass. Any other code is logged and thrown with the command,
        // error and output.
        if (installationCommandResult.ExitCode != 0 && installationCommandResult.ExitCode != -1)
        {
            _logger.PackageManagerExecutingCommandFailed(DependencyType.LERNA.ToString(), installCommand, workingDirectory);
            throw new InstallDependenciesFailureException($"Could not bootstrap lerna project with command `{installCommand}`", ResolvingModuleType.Npm, installCommand, installationCommandResult.Error, installationCommandResult.Output);
        }
    }
}
