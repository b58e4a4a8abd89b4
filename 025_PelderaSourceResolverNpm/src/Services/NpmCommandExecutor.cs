/*
 * Runs npm commands for a project folder through a shared command executor, and turns their output
 * into results or typed exceptions. _npmCommandProvider is replaced by IsNpmInstalled once the npm
 * major version is known, so later command builds and their execution environment follow that
 * version. IsNodeInstalled and every call through ExecuteNpmCommand read that field, so if no
 * provider was injected one must be set first. GenerateDependencyTree runs npm ls twice, once with
 * and once without dev dependencies, merges the two results and unwraps the folder's own entry and
 * workspace sub-packages. Extra NPM scan arguments are appended to the install and lock-file
 * commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Autofac.Features.Indexed;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Npm.Models;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.SourceResolver.PackageManagersDomain.Services;
using IFileSystem = System.IO.Abstractions.IFileSystem;
using ResolvingModuleType = Peldera.SourceResolver.PackageManagersDomain.ResolvingModuleType;

namespace Peldera.SourceResolver.Npm.Services
{
    public class NpmCommandExecutor : INpmCommandExecutor
    {
        // npm 7 and later refuse `config` in a workspace folder (ENOWORKSPACES) unless workspaces are off.
        private const string CommandGetPackageLockConfigValue = "config get package-lock --workspaces=false";
        /// <summary>
        /// GetPackageLockFolder takes the first non-empty line of this command's output as the
        /// folder.
        /// </summary>
        private const string CommandGetPackageLockFolder = "ls -ps";
        private const string FlagGetVersion = "--version";
        /// <summary>
        /// Group 1 captures the host that could not be looked up, and each capture becomes a Can't
        /// access host line.
        /// </summary>
        private const string PrivateArtifactoryGitNotFoundErrorRegex = "fatal: unable to look up (.*?) \\(port";
        /// <summary>
        /// This pattern is tried only when the git pattern finds nothing. Group 1 captures the
        /// requested target.
        /// </summary>
        private const string PrivateArtifactoryNotFoundErrorRegex = "request to (.*?) failed, reason:";

        /// <summary>
        /// Not readonly, because SetNpmCommandProvider replaces it after the npm version is read.
        /// It stays null until then if none was injected.
        /// </summary>
        private INpmCommandProvider _npmCommandProvider;
        /// <summary>
        /// Only the keys Npm6CommandProvider and Npm7CommandProvider are looked up here.
        /// </summary>
        private readonly IIndex<string, INpmCommandProvider> _npmCommandProviders;
        private readonly ICommandExecutor _commandExecutor;
        private readonly IJsonFileParser _jsonParser;
        private readonly IExtendedLogger _logger;
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Read once in the constructor. Its AdditionalScanArguments supply extra flags for NPM
        /// commands.
        /// </summary>
        private readonly IScanArguments _scanArguments;

        public NpmCommandExecutor(IIndex<string, INpmCommandProvider> npmCommandProviders,
            IScanArgumentsProvider scanArgumentsProvider,
            ICommandExecutor commandExecutor,
            IJsonFileParser jsonParser,
            IExtendedLogger logger,
            IFileSystem fileSystem,
            INpmCommandProvider npmCommandProvider = null
            )
        {
            _scanArguments = scanArgumentsProvider.GetScanArguments();
            _npmCommandProviders = npmCommandProviders;
            _npmCommandProvider = npmCommandProvider;
            _commandExecutor = commandExecutor;
            _jsonParser = jsonParser;
            _fileSystem = fileSystem;
            _logger = logger;
        }

        public async Task<bool> IsNodeInstalled()
        {
            _logger.PackageManagerExecutingCommand(ResolvingModuleType.Npm.ToString(), "node --version");
            // Runs in the current provider's environment, so a provider must already be present.
            var isInstalled = await _commandExecutor.IsCommandSuccessfullyExecuted(
                new CommandRequest("node --version",
                    _npmCommandProvider.ExecutionEnvironment));
            if (!isInstalled)
            {
                _logger.PackageManagerExecutingCommandFailed(ResolvingModuleType.Npm.ToString(), "node --version");
            }
            return isInstalled;
        }

        public async Task<bool> IsNpmInstalled(string npmPath)
        {
            var version = await NpmVersion(npmPath);

            if (version == null)
            {
                return false;
            }

            // Picks the provider for all later commands. A failed version read returns earlier and
            // leaves the previous provider in place.
            SetNpmCommandProvider(version.Major);

            return true;
        }

        public async Task<PackageVersion> NpmVersion(string npmPath)
        {
            var command = $"{npmPath} {FlagGetVersion}";
            _logger.PackageManagerExecutingCommand(ResolvingModuleType.Npm.ToString(), command);
            // Uses the Npm7 environment whatever the current provider is, because this call is
            // what decides the provider.
            var commandResult = await _commandExecutor.ExecuteCommand(new CommandRequest(command, ExecutionEnvironment.Npm7));
            if (!commandResult.Success)
            {
                _logger.PackageManagerExecutingCommandFailed(ResolvingModuleType.Npm.ToString(), command);
            }

            // Output such as 8.19.4 splits into major 8 and minor 19. A failed run gives null.
            // Output that does not start with two dotted numbers makes int.Parse throw.
            var versionString = commandResult.Output.Split('.');
            return commandResult.Success
                ? new PackageVersion(int.Parse(versionString[0]),
                    int.Parse(versionString[1]))
                : null;
        }

        private void SetNpmCommandProvider(int version)
        {
            // Majors up to 6 use the npm 6 commands, and 7 or above use the npm 7 ones. For
            // example, 6.14 maps to Npm6CommandProvider and 9.5 maps to Npm7CommandProvider.
            _npmCommandProvider = version <= 6
                    ? _npmCommandProviders["Npm6CommandProvider"]
                    : _npmCommandProviders["Npm7CommandProvider"];
        }

        public async Task<bool> GetPackageLockConfigValue(string npmPath, string dirPath)
        {
            var command = $"{npmPath} {CommandGetPackageLockConfigValue}";
            var processOutput = await ExecuteNpmCommand(dirPath, command);
            // Any non-zero exit becomes a PrerequisiteException that carries the command, the
            // error text and the output.
            if (processOutput.ExitCode != 0)
            {
                throw new PrerequisiteException("Could not get package-lock config value", ResolvingModuleType.Npm, command, processOutput.Error, processOutput.Output);
            }
            // Compared with true ignoring case. Any other text, such as false, yields false.
            return processOutput.Output.ToLower() == "true";
        }

        public async Task GeneratePackageLockFile(string npmPath, string dirPath, string configFilePath = null)
        {
            var command = _npmCommandProvider.BuildPackageLockFileFormatCommand(npmPath);

            // Fills the provider's {0} with --userconfig and the path, or with nothing when no
            // config file is given.
            command = string.Format(command, GenerateConfigurationFileFlag(configFilePath));

            // TryGetValue leaves additionalArguments null when no NPM arguments are set, and
            // interpolating null adds only a trailing space.
            _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.NPM, out var additionalArguments);
            command = $"{command} {additionalArguments}";

            var processOutput = await ExecuteNpmCommand(dirPath, command);

            if (processOutput.ExitCode != 0)
            {
                // The error text is searched for unreachable-host messages to choose which
                // exception to throw.
                throw ParseCreatePackageLockFileError(processOutput, command);
            }
        }

        public async Task RunInstallCommand(string npmPath, string dirPath, string configFilePath = null)
        {
            var command = _npmCommandProvider.BuildInstallDependenciesCommandFormatCommand(npmPath);
            // Unlike the lock-file path, an empty config path also produces no flag here.
            command = GenerateNpmInstallCommand(command, configFilePath);

            _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.NPM, out var additionalArguments);

            command = $"{command} {additionalArguments}";
            var processOutput = await ExecuteNpmCommand(dirPath, command);

            // Exit code 1 is tolerated. Only other non-zero codes raise
            // InstallDependenciesFailureException.
            if (processOutput.ExitCode != 0 && processOutput.ExitCode != 1)
            {
                throw new InstallDependenciesFailureException("Could not install dependencies in NpmService", ResolvingModuleType.Npm, command, processOutput.Error, processOutput.Output);
            }
        }

        public async Task<NpmListResult> GenerateDependencyTree(string npmPath, string dirPath, bool hasWorkspaces, bool isWorkspace, bool isPackageLockNotAllowed)
        {

            // Throws before any command runs when dirPath is null, empty or whitespace.
            Ensure.NotNullOrWhitespace(nameof(dirPath), dirPath);
            // The first run includes dev dependencies and the second omits them, so a name found
            // only in the first run is a dev-only dependency.
            var devDependencies = await this.GetDependencies(dirPath, _npmCommandProvider.BuildDependencyTreeJsonCommand(npmPath, hasWorkspaces, isWorkspace, isPackageLockNotAllowed, true), isWorkspace);
            var allDependencies = await this.GetDependencies(dirPath, _npmCommandProvider.BuildDependencyTreeJsonCommand(npmPath, hasWorkspaces, isWorkspace, isPackageLockNotAllowed), isWorkspace);

            if (devDependencies?.Dependencies is not null)
            {
                foreach (var (devDep, value) in devDependencies.Dependencies)
                {
                    // Dev is set on every entry from the dev run, but TryAdd keeps the existing
                    // production entry when the name is already there. Only names missing from the
                    // production tree arrive marked as dev. Example: a dev run {a, jest} and a
                    // production run {a} give {a with Dev false, jest with Dev true}.
                    value.Dev = true;
                    allDependencies.Dependencies.TryAdd(devDep, value);
                }
            }

            return allDependencies;
        }

        public async Task<bool> IsSignaturesVerified(string npmPath, string dirPath)
        {
            string command = null;
            try
            {
                command = _npmCommandProvider.BuildAuditSignaturesCommand(npmPath);
            }
            catch (NotImplementedException)
            {
                // command is still null here, so the log shows the default npm audit signatures
                // text.
                _logger.PackageManagerExecutingCommandFailed(ResolvingModuleType.Npm.ToString(), command ?? "npm audit signatures",
                   dirPath, "Not implemented for current version");
                // A provider without signature auditing reports the signatures as unverified
                // instead of letting the exception escape.
                return false;
            }
            var processResult = await ExecuteNpmCommand(dirPath, command);
            // The result is the command's Success flag alone. The output is not parsed.
            return processResult.Success;
        }
        public async Task<string> GetPackageLockFolder(string npmPath, string dirPath)
        {
            var command = $"{npmPath} {CommandGetPackageLockFolder}";
            var processOutput = await ExecuteNpmCommand(dirPath, command);

            // A missing or empty output gives an empty string.
            if (processOutput is null || processOutput.Output.IsNullOrEmpty())
            {
                return string.Empty;
            }

            // Splits on both Windows and Unix line endings. Output made only of line breaks leaves
            // no entries, and FirstOrDefault then returns null.
            var lines = processOutput.Output
                .Split(["\r\n", "\n", Environment.NewLine], StringSplitOptions.RemoveEmptyEntries);

            return lines.FirstOrDefault();
        }

        private async Task<CommandResult> ExecuteNpmCommand(string workingDirectory, string command)
        {
            _logger.PackageManagerExecutingCommand(ResolvingModuleType.Npm.ToString(), command, workingDirectory);
            // Runs in the working directory, under the current provider's execution environment.
            var commandRequest = new CommandRequest(workingDirectory, command, _npmCommandProvider.ExecutionEnvironment);
            var processOutput = await _commandExecutor.ExecuteCommand(commandRequest);

            if (!processOutput.Success)
            {
                // Failures are only logged here, with the error, output and exit code. Each caller
                // decides from the result whether to throw.
                _logger.PackageManagerExecutingCommandFailed(ResolvingModuleType.Npm.ToString(), command, workingDirectory, null,
                new { processOutput.Error, processOutput.Output, processOutput.ExitCode });
            }
            return processOutput;
        }

        /// <summary>
        /// Only null suppresses the flag. An empty path yields --userconfig followed by a space and
        /// nothing else.
        /// </summary>
        private static string GenerateConfigurationFileFlag(string configFilePath = null)
        {
            if (configFilePath is null)
            {
                return "";
            }

            return "--userconfig " + configFilePath;
        }

        private static Exception ParseCreatePackageLockFileError(CommandResult processOutput, string command)
        {
            // Example: an error containing fatal: unable to look up X (port ... captures X.
            var errorMatches = Regex.Matches(processOutput.Error, PrivateArtifactoryGitNotFoundErrorRegex);

            if (errorMatches.Count == 0)
            {
                errorMatches = Regex.Matches(processOutput.Error, PrivateArtifactoryNotFoundErrorRegex);
                if (errorMatches.Count == 0)
                {
                    // When no host message is recognised, the result is a generic
                    // InstallDependenciesFailureException.
                    return new InstallDependenciesFailureException("Failed to create package lock file", ResolvingModuleType.Npm, command, processOutput.Error, processOutput.Output);
                }
            }

            // Each match becomes its own line, and the lines are joined with newlines under the
            // failure heading.
            var uriCaptures = errorMatches.Cast<Match>().Select(x => $"Can't access host: {x.Groups[1].Value}");

            return new PrivateArtifactoryInaccessibleException($"{"Failed to create package lock file"} {Environment.NewLine} {string.Join(Environment.NewLine, uriCaptures)}", ResolvingModuleType.Npm, command, processOutput.Error, processOutput.Output);
        }

        private async Task<NpmListResult> GetDependencies(string dirPath, string command, bool isWorkspace)
        {
            var processOutput = await ExecuteNpmCommand(dirPath, command);
            // Exit code 1 still goes on to parsing the JSON. Only other non-zero codes throw.
            if (processOutput.ExitCode != 0 && processOutput.ExitCode != 1)
            {
                throw new BuildDependenciesHierarchyException("Failed to generate npm dependency tree", ResolvingModuleType.Npm, command, processOutput.Error, processOutput.Output);
            }

            var npmResponse = _jsonParser.ParseString<NpmListResult>(processOutput.Output);

            // Takes the last segment of the folder path, so /repo/app gives app. A trailing
            // separator gives an empty name, which matches no normal key.
            var dirName = _fileSystem.Path.GetFileName(dirPath) ?? string.Empty;

            // Applies only when the single top-level entry is named after the folder. For example,
            // {app: {dependencies: {...}}} for /repo/app lifts app's children to the top level.
            if (npmResponse.Dependencies.Count == 1 && npmResponse.Dependencies.TryGetValue(dirName, out var directPackageLockDependency))
            {
                // unwrap dependency tree for direct dependency
                npmResponse.Dependencies = directPackageLockDependency.Dependencies;

                // remove self-reference after unwrap
                npmResponse.Dependencies.Remove(dirName);
            }

            // Returns correct graph for workspace subpackages
            if (!isWorkspace || !npmResponse.Dependencies.Any())
            {
                // Folders that are not workspaces, and workspaces with no entries left, return
                // here without the file: search.
                return npmResponse;
            }

            // Finds the entry whose "file:" resolved path points at this folder's package.json,
            // comparing paths by suffix. npm writes the path relative to the root's node_modules
            // folder, so its leading "../" steps are dropped.
            var dependencyPackageToConsider = npmResponse.Dependencies.Values.FirstOrDefault(d =>
            {
                // Only entries resolved from a local file: path can match. Resolved may be null
                // here.
                if (
                    d.Resolved.IsNullOrEmpty() ||
                    !d.Resolved.Contains("file:")
                    )
                {
                    return false;
                }

                // Example: file:../../packages/app becomes /packages/app, and then
                // /packages/app/package.json. That matches a dirPath of /repo/packages/app.
                var packagePath = Regex.Replace(d.Resolved.Replace("file:", string.Empty), @"^(\.\./)+", "/");

                packagePath = _fileSystem.Path.Combine(packagePath, "package.json");

                // The first entry whose path suffix matches is used. If none matches, the tree is
                // returned unchanged.
                return _fileSystem.Path.Combine(dirPath, "package.json")
                    .EndsWith(packagePath);
            });

            if (dependencyPackageToConsider != null)
            {
                // That package's own dependencies replace the workspace-wide list.
                npmResponse.Dependencies = dependencyPackageToConsider.Dependencies;
            }

            return npmResponse;
        }

        private static string GenerateNpmInstallCommand(string installDependenciesCommandFormat, string configFilePath = null)
        {
            // A non-empty config path becomes --userconfig, the path and a trailing space.
            // Otherwise the placeholder is filled with an empty string.
            var userConfigFlag = "";
            if (!configFilePath.IsNullOrEmpty())
            {
                userConfigFlag += "--userconfig " + configFilePath + " ";
            }
            return string.Format(installDependenciesCommandFormat, userConfigFlag);
        }
    }
}
