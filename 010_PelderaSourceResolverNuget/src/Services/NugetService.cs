/*
 * Resolves a project's NuGet dependencies by running restore commands through the command executor
 * into a temporary lock file, then deserialising that file as a ProjectLockFile.
 * ResolveDependencies escalates through several stages. It runs the first dotnet command, and
 * reruns it with the final flag set when the SDK cannot target the framework. It switches to the
 * NuGet CLI when dotnet failed or was completely silent and the CLI exists. Finally, when partial
 * results are enabled, it reruns without the NuGet config file. The lock file is deleted in every
 * outcome. IsUnableToResolveThroughCli is a separate precheck, and when partial results are
 * enabled it also deletes global.json files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Extensions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Peldera.SourceResolver.Nuget.Models;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;
using Newtonsoft.Json;
using CommandResult = Peldera.SourceResolver.CommandExecution.CommandResult;
using DependencyResolverStatus = Peldera.SourceResolver.PackageManagersDomain.DependencyResolverStatus;

namespace Peldera.SourceResolver.Nuget.Services
{
    public sealed class NugetService : INugetService
    {
        private const string NoPackagesNugetRestoreOutput =
            "Nothing to do. This project does not specify any packages for NuGet to restore.";

        private const string NoPackagesRestoreOutput =
            "Nothing to do. None of the projects specified contain packages to restore.";

        /// <summary>
        /// The lazy group captures the source text between "for source " and the ". [" that follows
        /// it. Regex.Match uses only the first occurrence.
        /// </summary>
        private const string PrivateArtifactoryErrorRegex =
            @"Unable to load the service index for source (.*?)\. \[";

        private readonly INugetCommandExecutor _nugetCommandExecutor;
        /// <summary>
        /// This flag is copied from the scan arguments once at construction and read by every
        /// partial-results check.
        /// </summary>
        private readonly bool _shouldResolvePartialResults;
        private readonly IProxyBuilder _proxyBuilder;
        private readonly IScanArguments _scanArguments;
        private readonly IUserContext _userContext;
        private readonly IExtendedLogger _logger;
        private readonly IFileSystem _fileSystem;
        private readonly CancellationToken _cancellationToken;

        public NugetService(INugetCommandExecutor nugetCommandExecutor, IScanArgumentsProvider scanArgumentsProvider,
            IUserContextProvider userContextProvider, IProxyBuilder proxyBuilder, IFileSystem fileSystem,
            IExtendedLogger logger, ICancellationTokenProvider cancellationTokenProvider)
        {
            _scanArguments = scanArgumentsProvider.GetScanArguments();
            _userContext = userContextProvider.GetUserContext();
            _nugetCommandExecutor = nugetCommandExecutor;
            _shouldResolvePartialResults = _scanArguments.ShouldResolvePartialResults;
            _proxyBuilder = proxyBuilder;
            _fileSystem = fileSystem;
            _logger = logger;
            _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
        }

        public async Task<Maybe<ProjectLockFile>> ResolveDependencies(string baseDirectory, string relativeFilePath, string nugetConfigPath = null)
        {
            var workingDir = _fileSystem.Path.GetDirectoryName(relativeFilePath);
            // Empty parts are dropped before combining. For example, base "/repo" with
            // "app.csproj" gives "/repo", because the directory part is empty.
            var absoluteWorkingDir = _fileSystem.Path.Combine(new List<string>() { baseDirectory, workingDir }.Where(s => !string.IsNullOrEmpty(s)).ToArray());
            // Only the file name of the temp path is kept, so the lock file is written next to the
            // project and not in the temp folder.
            var lockFileName = _fileSystem.Path.GetFileName(_userContext.GetTempFilePath());
            var lockFullFilePath = _fileSystem.Path.Combine(new List<string>() { baseDirectory, workingDir, lockFileName }.Where(s => !string.IsNullOrEmpty(s)).ToArray());

            try
            {
                var proxyUrl = _proxyBuilder.GetProxy(_scanArguments.Proxies, false);
                var proxyEnvVarsNames = GetProxyEnvVarsNames(_scanArguments.Proxies.Keys);
                var envVars = new Dictionary<string, string>();
                // Each proxy variable name, such as http_proxy or https_proxy, is set to the same
                // proxy URL. Nothing is set when no proxy URL is built.
                if (!string.IsNullOrEmpty(proxyUrl))
                {
                    envVars.AddRange(proxyEnvVarsNames.ToDictionary(proxyEnvVarName => proxyEnvVarName, _ => proxyUrl));
                }

                var installCommand = _nugetCommandExecutor.GetInstallCommand(relativeFilePath, lockFileName, nugetConfigPath, false);
                var commandOutput = await ExecuteResolveCommand(baseDirectory, installCommand, envVars);
                // The status stays FullResults unless the config-less fallback below runs.
                var status = DependencyResolverStatus.FullResults;

                if (ShouldUseLatestSdk(commandOutput))
                {
                    installCommand = _nugetCommandExecutor.GetInstallCommand(relativeFilePath, lockFileName, nugetConfigPath, true);
                    commandOutput = await ExecuteResolveCommand(baseDirectory, installCommand, envVars);
                }

                if (await ShouldResolveNuget(absoluteWorkingDir, commandOutput))
                {
                    _logger.Info("Resolving with dotnet didn't succeed, trying through Nuget CLI");

                    installCommand = _nugetCommandExecutor.GetNugetInstallCommand(relativeFilePath, lockFileName, nugetConfigPath);
                    commandOutput = await ExecuteResolveCommand(baseDirectory, installCommand, envVars);
                }

                // This step requires a config path, enabled partial results, and a non-zero exit
                // code. The command is rebuilt with a null config path, and the config file is
                // moved aside while it runs.
                if (ShouldResolvePartialResults(nugetConfigPath, commandOutput.ExitCode))
                {
                    _logger.Info("Working with partial results logic: " + relativeFilePath, new
                    {
                        ApplicationExitCode = commandOutput.ExitCode,
                        ApplicationError = commandOutput.Error,
                        ApplicationOutput = commandOutput.Output
                    });

                    status = DependencyResolverStatus.PartialResults;
                    installCommand = _nugetCommandExecutor.GetInstallCommand(relativeFilePath, lockFileName, null, false);
                    commandOutput = await RunFallbackCommand(baseDirectory, nugetConfigPath, installCommand);
                }

                bool lockFileExists;
                var lockFileEmpty = true;
                // The assignments run only as far as short-circuiting reaches. If the file is
                // missing, lockFileEmpty keeps its initial true. A failed exit code counts only
                // when partial results are disabled.
                if (!(lockFileExists = LockFileExists(lockFullFilePath)) || (lockFileEmpty = LockFileIsEmpty(lockFullFilePath)) || ErrorCodeAndShouldNotResolvePartialResults(commandOutput.ExitCode))
                {
                    // Output saying there is nothing to restore means the project has no packages.
                    // That case returns None instead of throwing.
                    if (commandOutput.Output.Contains(NoPackagesRestoreOutput) || commandOutput.Output.Contains(NoPackagesNugetRestoreOutput))
                    {
                        return Maybe<ProjectLockFile>.None;
                    }

                    // The explicit message is set only when the lock file exists but is empty. A
                    // missing file, or a non-empty file with a failing exit code, gets the default
                    // message from ParseDotnetRestoreCommandError.
                    var msg = !lockFileExists || !lockFileEmpty ? null : "Unable to resolve, no dependencies provided by nuget";
                    throw ParseDotnetRestoreCommandError(commandOutput: commandOutput, restoreCommand: installCommand, message: msg);
                }

                var projectLock = Maybe<ProjectLockFile>.Set(JsonConvert.DeserializeObject<ProjectLockFile>(await _fileSystem.ReadFileAsync(lockFullFilePath, _logger, _cancellationToken)));
                projectLock.Value.DependencyResolverStatus = status;
                return projectLock;
            }
            finally
            {
                // Deletion runs after success, after the None return, and after the thrown error
                // alike, so lock files never accumulate next to projects.
                _fileSystem.DeleteFile(lockFullFilePath, _logger);
            }
        }

        private bool ShouldUseLatestSdk(CommandResult commandOutput) =>
            commandOutput.Output.Contains("The current .NET SDK does not support targeting");

        private async Task<bool> ShouldResolveNuget(string workingDirectory, CommandResult commandOutput)
        {
            // Escalation happens on a non-zero exit code, or on a zero exit code with no output
            // and no error at all. The CLI check runs only in those cases.
            var shouldResolve = commandOutput.ExitCode != 0 ||
                                (commandOutput.Error.Length == 0 && commandOutput.Output.Length == 0 && commandOutput.ExitCode == 0);

            if (shouldResolve)
            {
                shouldResolve = await _nugetCommandExecutor.CheckNugetCliExists(workingDirectory);
            }

            return shouldResolve;
        }

        private Task<CommandResult> ExecuteResolveCommand(string workingDirectory, string installCommand, IDictionary<string, string> environmentVariables)
        {
            _logger.Info("Running command: " + installCommand + " on working directory " + workingDirectory);
            return _nugetCommandExecutor.InstallCommand(workingDirectory, installCommand, environmentVariables);
        }

        /// <summary>
        /// The default message applies unless the caller passed one. It is then overridden by two
        /// cases: a silent successful run and output asking for build tools. The exception type
        /// depends only on whether the private-source pattern matched, in which case the
        /// inaccessible source is listed after the message.
        /// </summary>
        private static Exception ParseDotnetRestoreCommandError(CommandResult commandOutput, string restoreCommand, string message = null)
        {
            var outputAsString = commandOutput.Output;
            var match = Regex.Match(outputAsString, PrivateArtifactoryErrorRegex);
            message ??= "Failed to create package lock file";

            if (string.IsNullOrEmpty(commandOutput.Error) && string.IsNullOrEmpty(commandOutput.Output) &&
                commandOutput.ExitCode == 0)
            {
                message = "Empty packages.lock file";
            }
            else if (commandOutput.Output.Contains("tools must be installed to build"))
            {
                message = "External build tools are required to resolve dependencies";
            }

            return match.Success
                ? new PrivateArtifactoryInaccessibleException($"{message} {Environment.NewLine} {string.Join(Environment.NewLine, match.Groups[1].Captures.Select(x => "Can't access artifactory: " + x.Value + "."))}", ResolvingModuleType.Nuget, restoreCommand, commandOutput.Error, commandOutput.Output)
                : new InstallDependenciesFailureException(message, ResolvingModuleType.Nuget, restoreCommand, commandOutput.Error, commandOutput.Output);
        }

        private async Task<CommandResult> RunFallbackCommand(string workingDirectory, string nugetConfigPath, string installCommand)
        {
            // The config is parked as "tmpFile" in its own directory, or in the relative current
            // path when the config path has no directory part.
            var tmpFile = _fileSystem.Path.Combine((_fileSystem.Path.GetDirectoryName(nugetConfigPath) ?? string.Empty), "tmpFile");
            try
            {
                _fileSystem.MoveFile(nugetConfigPath, tmpFile, _logger);
                return await _nugetCommandExecutor.RunFallbackInstallCommand(workingDirectory, installCommand);
            }
            finally
            {
                // The config is moved back in finally, so it is restored even when the fallback
                // command throws.
                _fileSystem.MoveFile(tmpFile, nugetConfigPath, _logger);
            }
        }

        public async Task<bool> IsUnableToResolveThroughCli(string baseDirectory)
        {
            // The pattern also matches names that end in global.json, in any folder below the base
            // directory.
            var allGlobalJsonsWithPartialResults = _fileSystem.Directory.EnumerateFiles(baseDirectory, "*global.json", searchOption: SearchOption.AllDirectories);
            foreach (var filePath in allGlobalJsonsWithPartialResults)
            {
                if (_shouldResolvePartialResults && _fileSystem.File.Exists(filePath))
                {
                    _fileSystem.DeleteFile(filePath, _logger);
                }
            }

            // The result is true only when the executor reports that both dotnet and the NuGet CLI
            // are not installed. The NuGet check is skipped when dotnet is found.
            var value = !await _nugetCommandExecutor.IsInstalled();
            if(value)
            {
                value = !await _nugetCommandExecutor.IsNugetInstalled();
            }
            return value;
        }

        private bool LockFileExists(string lockFilePath) => _fileSystem.File.Exists(lockFilePath);
        /// <summary>
        /// A zero-length lock file is treated as a failed restore by ResolveDependencies.
        /// </summary>
        private bool LockFileIsEmpty(string lockFilePath) => _fileSystem.FileSize(lockFilePath) == 0;
        private bool ErrorCodeAndShouldNotResolvePartialResults(int exitCode) => !_shouldResolvePartialResults && exitCode != 0;
        private bool ShouldResolvePartialResults(string? nugetConfigPath, int exitCode) =>
            nugetConfigPath != null && _shouldResolvePartialResults && exitCode != 0;
        
        /// <summary>
        /// HTTP maps to "http_proxy" and HTTPS maps to "https_proxy". Any other proxy type yields
        /// null.
        /// </summary>
        private IEnumerable<string> GetProxyEnvVarsNames(IEnumerable<ProxyType> proxiesTypes) =>
            proxiesTypes.Select(proxyType =>
            {
                var type = proxyType switch
                {
                    ProxyType.HTTP => "http",
                    ProxyType.HTTPS => "https",
                    _ => string.Empty
                };

                return type;
            })
            .Select(type => string.IsNullOrEmpty(type) ? null : type + "_proxy");
    }
}
