/*
 * Runs sbt commands through the shared command executor. IsInstalled succeeds when "sbt
 * --script-version" runs successfully in the project directory. ExecuteCommand appends optional
 * parameters, runs the command, and treats two outcomes as failure: a non-zero exit, or output
 * containing a "module not found" line. A failure becomes a
 * PrivateArtifactoryInaccessibleException when output matches one of the artifactory patterns, and
 * an InstallDependenciesFailureException otherwise. Both exceptions carry the command, error text
 * and output, so a caller can retry from that output.
 */
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.Infra;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CollectionsExtensions = Peldera.Infra.EnumerableExtensions;

namespace Peldera.SourceResolver.Sbt.Services;

public sealed class SbtCommandExecutor : ISbtCommandExecutor
{
    private const string SbtVersionCommand = "sbt --script-version";
    private const string ModuleNotFoundRegex = @"module\s*not\s*found:\s*(?<dep>[^\n]*)";
    private const string PrivateArtifactoryWindowsTimeoutErrorRegex = @"Connection timed out: connect\)\)? while downloading \s*([^\n\r]*)";
    private const string PrivateArtifactoryLinuxTimeoutErrorRegex = @"Connection\stimed\sout\)\)?\swhile\sdownloading\s*([^\[]*)";
    private const string PrivateArtifactoryConnectionRefusedErrorRegex = @"Connection\srefused\)\)?\swhile\sdownloading\s*([^\[]*)";
    private const string PrivateArtifactoryUsingIvy = @"(""Private\sRepository"".*)";
        
    private readonly ICommandExecutor _commandExecutor;
    /// <summary>
    /// Patterns are tried in this order and the first that matches wins, so earlier entries take
    /// precedence when several would match.
    /// </summary>
    private readonly string[] _regexPatterns = 
    {
        PrivateArtifactoryWindowsTimeoutErrorRegex,
        PrivateArtifactoryLinuxTimeoutErrorRegex,
        PrivateArtifactoryConnectionRefusedErrorRegex,
        PrivateArtifactoryUsingIvy
    };

    public SbtCommandExecutor(ICommandExecutor commandExecutor)
    {
        _commandExecutor = commandExecutor;
    }

    public async Task<bool> IsInstalled(string? projectDir)
        => await _commandExecutor.IsCommandSuccessfullyExecuted(
            new CommandRequest(projectDir, SbtVersionCommand, ExecutionEnvironment.Sbt));

    public async Task<string> ExecuteCommand(string dirPath, string sbtCommand, string? additionalParameters)
    {
        // For example, command "cmd" with parameters "-x" runs "cmd -x"; null or empty parameters
        // leave the command unchanged.
        var fullCommand = additionalParameters.IsNullOrEmpty()
            ? sbtCommand
            : sbtCommand + " " + additionalParameters;

        var processOutput = await _commandExecutor.ExecuteCommand(
            new CommandRequest(dirPath, fullCommand, ExecutionEnvironment.Sbt));
        // Exit code 0 still counts as failure when sbt printed an unresolved module.
        if (processOutput.ExitCode != 0 || HasUnresolvedDependencies(processOutput.Output))
        {
            // The exception records sbtCommand without the appended parameters.
            throw ParseInstallDependenciesError(processOutput, sbtCommand);
        }

        return processOutput.Output;
    }

    /// <summary>
    /// Case-insensitive and multiline, unlike the artifactory patterns, which are matched with
    /// default options.
    /// </summary>
    private bool HasUnresolvedDependencies(string output) => Regex.Match(output, ModuleNotFoundRegex,
        RegexOptions.IgnoreCase | RegexOptions.Multiline).Success;

    private Exception ParseInstallDependenciesError(CommandResult processOutput, string command)
    {
        var matchRegex = TryMatchRegex(processOutput.Output);
        if (matchRegex.HasValue is false)
        {
            return new InstallDependenciesFailureException(
                "Failed to compile sbt",
                ResolvingModuleType.Sbt,
                command,
                processOutput.Error,
                processOutput.Output);
        }

        // Only the first matching pattern's first match is used. Group 1 sits outside any
        // quantifier, so it holds one capture and the message names one artifact.
        var unresolvedDepsMsgs = matchRegex.Value.Groups[1].Captures
            .Select(x => "Can't access artifactory: " + x.Value.Trim() + ".");
        return new PrivateArtifactoryInaccessibleException(
            $"Failed to compile sbt {Environment.NewLine} {string.Join(Environment.NewLine, unresolvedDepsMsgs)}",
            ResolvingModuleType.Sbt,
            command,
            processOutput.Error,
            processOutput.Output);
    }

    private Maybe<Match> TryMatchRegex(string text) 
    {
        foreach (var pattern in _regexPatterns)
        {
            Match matchRegex = Regex.Match(text, pattern);
            if (matchRegex.Success)
            {
                return Maybe<Match>.Set(matchRegex);
            }
        }

        return Maybe<Match>.None;
    }
}
