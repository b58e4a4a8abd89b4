/*
 * Builds RubyGems command requests and passes them to the shared command executor in the RubyGems
 * execution environment. The availability checks run a version command in the project root and
 * report only whether it succeeded. Lock creation runs "bundler lock" in the manifest's own
 * directory, resolved against the project path captured at construction. Only lock creation also
 * passes the two Bundler settings held in _environmentVariables.
 */
using System.IO.Abstractions;
using Humanizer;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;

namespace Peldera.SourceResolver.RubyGems.LockFileProcessor.CommandExecution;

public sealed class RubyGemsCommandExecutorService : IRubyGemsCommandExecutorService
{
    private readonly ICommandExecutor _commandExecutor;
    private readonly IFileSystem _fileSystem;
    /// <summary>
    /// Passed only with the lock creation request; the availability checks and the Bundler install
    /// run without these variables.
    /// </summary>
    private readonly IDictionary<string, string> _environmentVariables  =  new Dictionary<string, string>
        {{ "BUNDLE_NO_INSTALL", "TRUE" }, { "BUNDLE_GLOBAL_GEM_CACHE", "TRUE" }};
    private readonly string _projectPath;
    private const string CheckGemCommand = "gem --version";
    private const string CheckBundlerCommand = "bundler --version";
    private const string InstallBundlerCommand = "gem install bundler";
    /// <summary>
    /// The {0} placeholder receives the lock file path after all double quotes are removed, so the
    /// path cannot end the quoted argument early.
    /// </summary>
    private const string GenerateLockCommand = "bundler lock --lockfile=\"{0}\"  ";

    public RubyGemsCommandExecutorService(ICommandExecutor commandExecutor,
        IProjectContextProvider projectContextProvider, IFileSystem fileSystem)
    {
        _commandExecutor = commandExecutor;
        _fileSystem = fileSystem;
        // The project path is read once here, so later changes to the project context are not seen
        // by this instance.
        _projectPath = projectContextProvider.GetProjectContext().ProjectPath;
    }

    public Task InstallBundler()
    {
        // This request carries no working directory and no extra environment variables.
        return _commandExecutor.ExecuteCommand(new CommandRequest(InstallBundlerCommand, ExecutionEnvironment.RubyGems));
    }

    public Task<bool> IsGemAvailable()
    {
        return RunCommandAndCheckForSuccess(CheckGemCommand);
    }

    public Task<bool> IsBundlerAvailable()
    {
        return RunCommandAndCheckForSuccess(CheckBundlerCommand);
    }

    public Task<CommandResult> RunLockCreationCommand(string manifestFilePath, string lockFilePath,
        string[] includeScopes = null, string[] excludeScopes = null)
    {
		// For example, a lock path of ab"c.lock yields the argument --lockfile="abc.lock".
		var command = GenerateLockCommand.FormatWith(lockFilePath?.Replace("\"", string.Empty));
		// The manifest path is split on the platform separator and its last segment, the file
		// name, is dropped: "sub/app/Gemfile" gives "sub/app".
		var pathSegments = manifestFilePath.Split(_fileSystem.Path.DirectorySeparatorChar);
		var manifestDirectory = string.Join(_fileSystem.Path.DirectorySeparatorChar, pathSegments[..^1]);
		// A bare "Gemfile" leaves an empty directory, and Path.Combine with an empty second part
		// returns the project path, so the command runs in the project root.
		var workingDirectory = _fileSystem.Path.Combine(_projectPath, manifestDirectory);
		var commandRequest = new CommandRequest(workingDirectory, command, _environmentVariables, ExecutionEnvironment.RubyGems);

        return _commandExecutor.ExecuteCommand(commandRequest);
    }

    private async Task<bool> RunCommandAndCheckForSuccess(string command)
    {
        var bundlerCommand = new CommandRequest(_projectPath, command, ExecutionEnvironment.RubyGems);
        // Only the success flag is returned; any command output is discarded.
        return await _commandExecutor.IsCommandSuccessfullyExecuted(bundlerCommand);
    }
}
