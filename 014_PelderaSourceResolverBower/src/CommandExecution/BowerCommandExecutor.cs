/*
 * Wraps the bower and npm command lines the resolver needs, logging each command before it runs
 * and logging failures with the exit code and output. IsInstalled reports only whether `bower
 * --version` succeeds. IsResolverInstalled returns the raw result of an `npm list -g` check and
 * leaves the caller to inspect it. GetPackageInfo runs `bower info` with JSON output in the
 * project directory. When partial results are allowed, a failed info query is handed back
 * unchanged; otherwise it becomes an exception whose type depends on the error text.
 */
using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;

namespace Peldera.SourceResolver.Bower.CommandExecution;

public class BowerCommandExecutor : IBowerCommandExecutor
{
    private readonly ICommandExecutor _commandExecutor;
    private readonly IExtendedLogger _logger;
    private readonly IScanArguments _scanArguments;

    /// <summary>
    /// Used as a regular expression against stderr. When it matches, the failure is raised as
    /// PrivateArtifactoryInaccessibleException instead of InstallDependenciesFailureException.
    /// </summary>
    private const string BowerPrivateArtifactoryRegexError = "URL sources can't resolve targets";
    private const string BowerIsDependencyInstalledCommand = "npm list -g {0}";
    /// <summary>
    /// {0} is the prepared name-and-range argument built by the dependency handler. --json gives
    /// parseable output and config.interactive=false disables prompts.
    /// </summary>
    private const string InfoCommand = "bower info {0} --json --force --config.interactive=false";
    private const string VersionCommand = "bower --version";

    public BowerCommandExecutor(IScanArgumentsProvider scanArgumentsProvider, ICommandExecutor commandExecutor,
        IExtendedLogger logger)
    {
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _commandExecutor = commandExecutor;
        _logger = logger;
    }

    public async Task<bool> IsInstalled()
    {
        _logger.PackageManagerExecutingCommand(ResolvingModuleType.Bower.ToString(), VersionCommand);

        var result = await _commandExecutor.IsCommandSuccessfullyExecuted(new CommandRequest(VersionCommand,
            ExecutionEnvironment.Bower));

        if (!result)
        {
            _logger.PackageManagerExecutingCommandFailed(ResolvingModuleType.Bower.ToString(), VersionCommand);
        }

        return result;
    }

    /// <summary>
    /// The npm exit code decides whether the resolver counts as installed. A nonzero code is only
    /// logged here; the caller makes the decision.
    /// </summary>
    public async Task<CommandResult> IsResolverInstalled(string resolver)
    {
        var isResolverInstalledCommand = string.Format(BowerIsDependencyInstalledCommand, resolver);
        _logger.PackageManagerExecutingCommand(ResolvingModuleType.Bower.ToString(), isResolverInstalledCommand);

        var result = await _commandExecutor.ExecuteCommandAndReadOutputFile(
            new CommandRequest(isResolverInstalledCommand, ExecutionEnvironment.Bower));

        if (result.ExitCode != 0)
        {
            _logger.PackageManagerExecutingCommandFailed(ResolvingModuleType.Bower.ToString(),
                isResolverInstalledCommand, null, null, new
                {
                    exitCode = result.ExitCode,
                    output = result.Output
                });
        }

        return result;
    }

    public async Task<CommandResult> GetPackageInfo(string workingDirectory, string name, string additionalParameters)
    {
        // additionalParameters is appended after a space, and a null value leaves just the
        // trailing space. For example, jquery#'~3.1.0' gives bower info jquery#'~3.1.0' --json
        // --force --config.interactive=false followed by a space.
        var command = string.Format(InfoCommand, name) + " " + additionalParameters;
        _logger.PackageManagerExecutingCommand(ResolvingModuleType.Bower.ToString(), command);

        var result = await _commandExecutor.ExecuteCommand(
            new CommandRequest(workingDirectory, command, ExecutionEnvironment.Bower));

        if (result.ExitCode == 0)
        {
            return result;
        }

        _logger.PackageManagerExecutingCommandFailed(ResolvingModuleType.Bower.ToString(), command, null, null,
            new
            {
                exitCode = result.ExitCode,
                output = result.Output,
                error = result.Error
            });

        // With partial results enabled, the failed result is returned so the caller can skip this
        // package and carry on. Otherwise the scan stops with an exception.
        if (_scanArguments.ShouldResolvePartialResults)
        {
            return result;
        }
        
        throw ParseCommandError(result);
    }
    
    /// <summary>
    /// Both exceptions carry the info command template rather than the formatted command, together
    /// with stderr and stdout.
    /// </summary>
    private static Exception ParseCommandError(CommandResult processOutput)
    {
        if (Regex.Match(processOutput.Error, BowerPrivateArtifactoryRegexError).Success)
        {
            return new PrivateArtifactoryInaccessibleException(
                $"Failed to resolve bower dependencies - {BowerPrivateArtifactoryRegexError}", ResolvingModuleType.Bower,
                InfoCommand, processOutput.Error, processOutput.Output)
            {
                Command = InfoCommand,
                Error = processOutput.Error,
                Output = processOutput.Output
            };
        }

        return new InstallDependenciesFailureException("Failed to resolve bower dependencies",
            ResolvingModuleType.Bower, InfoCommand, processOutput.Error, processOutput.Output);
    }
}
