/*
 * Builds poetry command lines and hands them to the shared command executor to run in the Poetry
 * execution environment. It parses no output and passes results or success flags back as given.
 */
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.Poetry.Services;

public sealed class PoetryCommandExecutorService : IPoetryCommandExecutorService
{
    private const string PoetryPath = "poetry";
    private const string CommandInstallDependencies = "install";
    private const string CommandGetDependencies = "show";

    private const string FlagVersion = "--version";
    private const string FlagTree = "--tree";

    private readonly ICommandExecutor _commandExecutor;

    public PoetryCommandExecutorService(ICommandExecutor commandExecutor)
    {
        _commandExecutor = commandExecutor;
    }

    public Task<bool> IsPoetryInstalled()
    {
        // Runs poetry --version with no working directory; the executor's success check is the
        // whole answer.
        return _commandExecutor.IsCommandSuccessfullyExecuted(
            new CommandRequest($"{PoetryPath} {FlagVersion}", ExecutionEnvironment.Poetry));
    }

    public Task<CommandResult> InstallDependencies(string workingDirectory, string? additionalParameters)
    {
        // Extra parameters are appended after a space only when non-empty: "--no-root" gives
        // poetry install --no-root, while null or empty gives plain poetry install.
        var command = string.IsNullOrEmpty(additionalParameters)
            ? $"{PoetryPath} {CommandInstallDependencies}"
            : $"{PoetryPath} {CommandInstallDependencies} {additionalParameters}";
        return _commandExecutor.ExecuteCommand(new CommandRequest(workingDirectory, command, ExecutionEnvironment.Poetry));
    }

    public Task<CommandResult> GenerateDependenciesVersions(string workingDirectory)
    {
        // Plain poetry show output is what the versions parser reads; the --tree variant below
        // feeds the tree parser.
        return _commandExecutor.ExecuteCommand(new CommandRequest(
            workingDirectory,
            $"{PoetryPath} {CommandGetDependencies}",
            ExecutionEnvironment.Poetry));
    }

    public Task<CommandResult> GenerateDependencyTree(string workingDirectory)
    {
        return _commandExecutor.ExecuteCommand(new CommandRequest(
            workingDirectory, $"{PoetryPath} {CommandGetDependencies} {FlagTree}",
            ExecutionEnvironment.Poetry));
    }
}
