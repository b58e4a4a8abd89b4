/*
 * Builds pip, virtualenv and pipdeptree command lines for one Python executable, supplied by
 * IPipExecutableService, and runs them through ICommandExecutor. Except for virtual env creation
 * and the bash call that runs the generated script, each command is prefixed by
 * CombineCommandWithActivation with the venv activation step for the current OS. The venv at
 * venvPath must therefore exist, via CreateVirtualEnv, before the other methods run. Tooling
 * installs throw PrerequisiteException on a nonzero exit code and the tree and graph queries throw
 * BuildDependenciesHierarchyException. Requirement, setup-tools and script installs return the raw
 * CommandResult for the caller to judge.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.EmbeddedResources;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;

namespace Peldera.SourceResolver.Pip.CommandExecution
{
    internal sealed class PipCommandExecutor
    : IPipCommandExecutor
    {
        /// <summary>
        /// Format templates that are appended after the executable, so CreateVirtualEnvCommand with
        /// envName "env" becomes "&lt;executable&gt; -m virtualenv env".
        /// </summary>
        private const string CreateVirtualEnvCommand = "-m virtualenv {0}";
        private const string InstallCommand = "-m pip install {0} {1} --no-input";
        private const string InstallSetupToolsCommand = "-m pip install {0} --no-input";
        private const string InstallRequirementsFileCommand = "-m pip install -r {0} --no-input";
        private const string InstallGraphvizModuleCommand = "-m pip install graphviz=={0}";
        private const string InstallPipDepTreeModuleCommand = "-m pip install pipdeptree=={0}";
        private const string InstallMetadataModuleCommand = "-m pip install importlib_metadata --no-input";
        private const string UninstallMetadataModuleCommand = "-m pip uninstall importlib_metadata zipp --yes";
        /// <summary>
        /// The -e list keeps the tooling packages (pip, pipdeptree, setuptools, wheel, graphviz)
        /// out of the tree. The tree methods may append the project name to this same comma list,
        /// so -e must stay the last option in both templates.
        /// </summary>
        private const string GetDependenciesTreeCommand = "-m pipdeptree -e pip,pipdeptree,setuptools,wheel,graphviz";
        private const string GetDependenciesGraphCommand = "-m pipdeptree --graph-output dot -e pip,pipdeptree,setuptools,wheel,graphviz";

        /// <summary>
        /// Matches any character other than ASCII letters, digits, '.', '_' and '-'. Callers
        /// replace matches with nothing, so "my pkg;x" becomes "mypkgx" before it is put into a
        /// command line or into Python source.
        /// </summary>
        private static readonly Regex s_unsafeProjectNameCharactersRegex = new(@"[^A-Za-z0-9._\-]", RegexOptions.Compiled);

        private readonly IOperatingSystemProvider _operatingSystemProvider;
        /// <summary>
        /// Supplies the executable, the execution environment and the default module versions. It
        /// is fixed for the instance, so one executor always targets one Python version.
        /// </summary>
        private readonly IPipExecutableService _commandsProvider;
        private readonly ICommandExecutor _commandExecutor;
        private readonly IExtendedLogger _logger;
        private readonly IEmbeddedResourceProvider _embeddedResourceProvider;
        private readonly IFileSystem _fileSystem;
        private readonly IScanArguments _scanArguments;
        public PipCommandExecutor(IOperatingSystemProvider operatingSystemProvider,
            IScanArgumentsProvider scanArgumentsProvider,
            IPipExecutableService commandsProvider,
            ICommandExecutor commandExecutor,
            IExtendedLogger logger, IEmbeddedResourceProvider embeddedResourceProvider, IFileSystem fileSystem)
        {
            // Scan arguments are fetched once here and reused by every install that reads a
            // version override.
            _scanArguments = scanArgumentsProvider.GetScanArguments();
            _operatingSystemProvider = operatingSystemProvider;
            _commandsProvider = commandsProvider;
            _commandExecutor = commandExecutor;
            _logger = logger;
            _embeddedResourceProvider = embeddedResourceProvider;
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// Runs "&lt;executable&gt; -m virtualenv &lt;envName&gt;" in workingDirectory without
        /// activation or proxy variables, because this call is what creates the venv. A nonzero
        /// exit raises PrerequisiteException carrying the command, stderr and stdout.
        /// </summary>
        public async Task CreateVirtualEnv(string envName, string workingDirectory)
        {
            var createVirtualEnvCommand = _commandsProvider.GetExecutable() + " " + string.Format(CreateVirtualEnvCommand, envName);

            var virtualEnvResult = await _commandExecutor.ExecuteCommand(
                new CommandRequest(workingDirectory, createVirtualEnvCommand, _commandsProvider.ExecutionEnvironment));

            if (virtualEnvResult.ExitCode != 0)
            {
                throw new PrerequisiteException(
                    $"Failed to create virtual env.",
                    ResolvingModuleType.Pip, createVirtualEnvCommand, virtualEnvResult.Error, virtualEnvResult.Output);
            }
        }

        public async Task InstallPipDependencyTreeModule(IDictionary<string, string> proxyEnvVars,
            string venvPath, string workingFolder)
        {
            // A PipDepTreeVersion from the scan arguments wins, and the executable service's
            // default is used only when it is null. The chosen value is pinned after "==".
            var moduleVersion = _scanArguments.PipDepTreeVersion ?? _commandsProvider.GetPipDepTreeDefaultVersion();
            var wrappedCommand = string.Format(InstallPipDepTreeModuleCommand, moduleVersion);
            // Activation is prefixed so the pinned install runs with the venv's environment and
            // the caller's proxy variables.
            var installDependencyTreeModuleCommand = CombineCommandWithActivation(venvPath, wrappedCommand);

            var dependencyTreeModuleInstallationResult = await _commandExecutor.ExecuteCommand(
                new CommandRequest(workingFolder, installDependencyTreeModuleCommand, proxyEnvVars,
                    _commandsProvider.ExecutionEnvironment));

            if (dependencyTreeModuleInstallationResult.ExitCode != 0)
            {
                throw new PrerequisiteException(
                    "Failed to install pip dependency tree",
                    ResolvingModuleType.Pip, installDependencyTreeModuleCommand, dependencyTreeModuleInstallationResult.Error,
                    dependencyTreeModuleInstallationResult.Output);
            }
        }

        public async Task InstallGraphvizModule(IDictionary<string, string> proxyEnvVars,
            string venvPath, string workingFolder)
        {
            // Uses the same resolution as pipdeptree: GraphvizVersion from the scan arguments, or
            // else the service default.
            var moduleVersion = _scanArguments.GraphvizVersion ?? _commandsProvider.GetGraphvizDefaultVersion();
            var wrappedCommand = string.Format(InstallGraphvizModuleCommand, moduleVersion);
            var installGraphvizModuleCommand = CombineCommandWithActivation(venvPath, wrappedCommand);

            var graphvizModuleInstallationResult = await _commandExecutor.ExecuteCommand(
                new CommandRequest(workingFolder, installGraphvizModuleCommand, proxyEnvVars,
                    _commandsProvider.ExecutionEnvironment));

            if (graphvizModuleInstallationResult.ExitCode != 0)
            {
                throw new PrerequisiteException(
                    "Failed to install graphviz",
                    ResolvingModuleType.Pip, installGraphvizModuleCommand, graphvizModuleInstallationResult.Error,
                    graphvizModuleInstallationResult.Output);
            }
        }

        /// <summary>
        /// Builds a bash script from the embedded InstallOneByOne.sh template and runs it with bash
        /// whatever the OS provider reports. The script's CommandResult is returned without
        /// checking the exit code.
        /// </summary>
        public async Task<CommandResult> ExecuteScriptCommand(IDictionary<string, string> proxyEnvVars,
            Dictionary<string, string> dependencyList, string additionalParameters, string workingFolder,
            string venvPath, CancellationToken cancellationToken)
        {
            // The template is expected to hold the {packages} and {packagesCount} placeholders,
            // and string.Replace leaves the text unchanged if either is absent.
            using var templateStreamReader = new StreamReader(_embeddedResourceProvider.GetResourceStream<AssemblyAnchor>("Templates.InstallOneByOne.sh"));
            var scriptContent = await templateStreamReader
                .ReadToEndAsync(cancellationToken);

            // A random file name inside workingFolder gives each call its own script file.
            var scriptFile = _fileSystem.Path.Combine(workingFolder, _fileSystem.Path.GetRandomFileName());
            // The cleanup wrapper is created before the try block. If building the script content
            // throws, the file has not been written yet, so there is nothing to delete.
            var disposableScriptFile = new Disposable(DeleteFile(scriptFile), _logger);
            StringBuilder installationCommands = new();
            var index = 0;
            // Each entry yields two script lines keyed packages[i:0] and packages[i:1], with i
            // counting from 0. An empty dictionary leaves {packages} empty and sets
            // {packagesCount} to 0.
            foreach (var (moduleName, moduleVersion) in dependencyList)
            {
                // The dictionary value fills the first slot of InstallCommand and the key fills
                // the second, each single-quoted by QuoteForBash.
                var installCommand = string.Format(InstallCommand, QuoteForBash(moduleVersion), QuoteForBash(moduleName));
                // TrimEnd removes the trailing space left when additionalParameters is null or
                // empty.
                var commandWithPath = $"{CombineCommandWithActivation(venvPath, installCommand)} {additionalParameters}".TrimEnd();
                // The :0 entry is the package key with backslashes removed. The :1 entry is the
                // whole activation-plus-install command, quoted again as one bash word so the
                // array element holds it as a single string.
                installationCommands.Append("packages[").Append(index).Append(":0]=").AppendLine(QuoteForBash((moduleName).Replace("\\", "")));
                installationCommands.Append("packages[").Append(index).Append(":1]=").AppendLine(QuoteForBash(commandWithPath));
                index++;
            }

            scriptContent = scriptContent.Replace("{packages}", installationCommands.ToString());
            // packagesCount is the number of entries written, for example 3 for a three-entry
            // dictionary.
            scriptContent = scriptContent.Replace("{packagesCount}", index.ToString());
            try
            {
                // The cancellation token reaches the template read and this write, but the
                // CommandRequest for the bash run does not carry it.
                await _fileSystem.File.WriteAllTextAsync(scriptFile, scriptContent, cancellationToken);
                var command = "bash " + scriptFile;
                _logger.Info($"Executing `{command}` in {nameof(workingFolder)}={workingFolder}");

                var commandRequest = new CommandRequest(workingFolder, command, proxyEnvVars, _commandsProvider.ExecutionEnvironment);
                var result = await _commandExecutor.ExecuteCommand(commandRequest);

                return result;
            }
            finally
            {
                // Runs in finally, so the DeleteFile action is invoked whether the write or the
                // command returns or throws.
                disposableScriptFile.Dispose();
            }
        }

        /// <summary>
        /// Runs pipdeptree inside the venv through ExecuteCommandAndReadOutputFile and throws
        /// BuildDependenciesHierarchyException on a nonzero exit. With projectName "my-app" the
        /// command ends in "-e pip,pipdeptree,setuptools,wheel,graphviz,my-app", so the project
        /// itself is also left out of the tree.
        /// </summary>
        public async Task<CommandResult> GenerateDependencyTree(string venvPath,
            string workingFolder, string projectName = null)
        {
            var dependencyTreeResolveCommand = CombineCommandWithActivation(venvPath, GetDependenciesTreeCommand);

            if (!string.IsNullOrEmpty(projectName))
            {
                dependencyTreeResolveCommand = $"{dependencyTreeResolveCommand},{s_unsafeProjectNameCharactersRegex.Replace(projectName, string.Empty)}";
            }

            // The result is returned only when the exit code is 0, and callers read the tree text
            // from the returned CommandResult.
            var dependencyTreeResolveResult = await _commandExecutor.ExecuteCommandAndReadOutputFile(new CommandRequest(
                workingFolder, dependencyTreeResolveCommand, _commandsProvider.ExecutionEnvironment));

            if (dependencyTreeResolveResult.ExitCode != 0)
            {
                throw new BuildDependenciesHierarchyException($"Failed to resolve pip dependency tree",
                    ResolvingModuleType.Pip, dependencyTreeResolveCommand, dependencyTreeResolveResult.Error,
                    dependencyTreeResolveResult.Output);
            }

            return dependencyTreeResolveResult;
        }

        /// <summary>
        /// Follows the same flow as GenerateDependencyTree but adds --graph-output dot, so
        /// pipdeptree emits a DOT graph; projectName is cleaned and appended to the exclusion list
        /// in the same way.
        /// </summary>
        public async Task<CommandResult> GenerateDependencyGraph(string venvPath,
            string workingFolder, string projectName = null)
        {
            var dependencyTreeResolveCommand = CombineCommandWithActivation(venvPath, GetDependenciesGraphCommand);

            if (!string.IsNullOrEmpty(projectName))
            {
                dependencyTreeResolveCommand = $"{dependencyTreeResolveCommand},{s_unsafeProjectNameCharactersRegex.Replace(projectName, string.Empty)}";
            }

            var dependencyTreeResolveResult = await _commandExecutor.ExecuteCommandAndReadOutputFile(new CommandRequest(
                workingFolder, dependencyTreeResolveCommand, _commandsProvider.ExecutionEnvironment));

            if (dependencyTreeResolveResult.ExitCode != 0)
            {
                throw new BuildDependenciesHierarchyException($"Failed to resolve pip dependency tree",
                    ResolvingModuleType.Pip, dependencyTreeResolveCommand, dependencyTreeResolveResult.Error,
                    dependencyTreeResolveResult.Output);
            }

            return dependencyTreeResolveResult;
        }


        /// <summary>
        /// Returns the CommandResult without checking the exit code, so the caller decides how to
        /// handle a failed install.
        /// </summary>
        public Task<CommandResult> InstallRequirementsFile(IDictionary<string, string> proxyEnvVars,
            string pipAdditionalParameters, string requirementsFilePath,
            string workingFolder, string venvPath)
        {
            // The path is made relative to workingFolder, where the command runs:
            // "/src/sub/req.txt" with workingFolder "/src" becomes "sub/req.txt". It is then
            // passed through PathUtil.SanitizeFilePath for the current OS.
            requirementsFilePath = Path.GetRelativePath(workingFolder, requirementsFilePath);
            var wrappedCommand = string.Format(
                InstallRequirementsFileCommand, PathUtil.SanitizeFilePath(_operatingSystemProvider, requirementsFilePath));
            // pipAdditionalParameters follows a single space and is not trimmed, so a null or
            // empty value leaves a trailing space.
            var installRequirementsFileCommand = CombineCommandWithActivation(venvPath, wrappedCommand) + " " + pipAdditionalParameters;
            _logger.Info($"Executing `{installRequirementsFileCommand}` in {nameof(workingFolder)}={workingFolder}");
            return _commandExecutor.ExecuteCommand(
                new CommandRequest(workingFolder, installRequirementsFileCommand, proxyEnvVars,
                    _commandsProvider.ExecutionEnvironment));
        }

        /// <summary>
        /// options fills the pip install target slot, followed by --no-input and
        /// pipAdditionalParameters. As in InstallRequirementsFile, the exit code is left to the
        /// caller.
        /// </summary>
        public Task<CommandResult> InstallUsingSetupTools(IDictionary<string, string> proxyEnvVars,
            string pipAdditionalParameters, string workingFolder, string options, string venvPath)
        {
            var wrappedCommand = string.Format(
                InstallSetupToolsCommand, options);
            var installSetupToolsCommand = CombineCommandWithActivation(venvPath, wrappedCommand) + " " + pipAdditionalParameters;

            _logger.Info($"Executing `{installSetupToolsCommand}` in {nameof(workingFolder)}={workingFolder}");
            return _commandExecutor.ExecuteCommand(
                new CommandRequest(workingFolder, installSetupToolsCommand, proxyEnvVars,
                    _commandsProvider.ExecutionEnvironment));
        }

        /// <summary>
        /// Installs importlib_metadata into the venv, runs a one-line Python script that prints the
        /// project's Provides-Extra and Requires-Dist lists, then uninstalls importlib_metadata and
        /// zipp. The script's exit code is not checked and its result is returned. If the install
        /// throws, neither the script nor the uninstall runs, and if the uninstall throws, the
        /// result already obtained is not returned.
        /// </summary>
        public async Task<CommandResult> GetProjectMetadataFromSetupTools(
            IDictionary<string, string> proxyEnvVars, string workingFolder, string projectName, string venvPath)
        {
            await InstallPipMetadataModule(proxyEnvVars, venvPath, workingFolder);

            var getProjectMetadataCommand = CombineCommandWithActivation(venvPath, ScriptToGetProjectMetadata(projectName));
            _logger.Info($"Executing `{getProjectMetadataCommand}` in {nameof(workingFolder)}={workingFolder}");
            var result = await _commandExecutor.ExecuteCommand(
                new CommandRequest(workingFolder, getProjectMetadataCommand, proxyEnvVars,
                    _commandsProvider.ExecutionEnvironment));

            await UninstallPipMetadataModule(proxyEnvVars, venvPath, workingFolder);

            return result;
        }

        /// <summary>
        /// Throws PrerequisiteException on a nonzero exit. The exception records the bare pip
        /// command, not the activation-prefixed one that was run.
        /// </summary>
        private async Task InstallPipMetadataModule(IDictionary<string, string> proxyEnvVars, string venvPath, string workingFolder)
        {
            var installMetadataModuleCommand = CombineCommandWithActivation(venvPath, InstallMetadataModuleCommand);

            var metadataModuleInstallationResult = await _commandExecutor.ExecuteCommand(
                new CommandRequest(workingFolder, installMetadataModuleCommand, proxyEnvVars,
                    _commandsProvider.ExecutionEnvironment));

            if (metadataModuleInstallationResult.ExitCode != 0)
            {
                throw new PrerequisiteException(
                    "Failed to install pip metadata module",
                    ResolvingModuleType.Pip, InstallMetadataModuleCommand, metadataModuleInstallationResult.Error,
                    metadataModuleInstallationResult.Output);
            }
        }

        /// <summary>
        /// Removes importlib_metadata together with zipp, and --yes lets pip uninstall proceed
        /// without a prompt.
        /// </summary>
        private async Task UninstallPipMetadataModule(IDictionary<string, string> proxyEnvVars, string venvPath, string workingFolder)
        {
            var uninstallMetadataModuleCommand = CombineCommandWithActivation(venvPath, UninstallMetadataModuleCommand);

            var metadataModuleUninstallationResult = await _commandExecutor.ExecuteCommand(
                new CommandRequest(workingFolder, uninstallMetadataModuleCommand, proxyEnvVars,
                    _commandsProvider.ExecutionEnvironment));

            if (metadataModuleUninstallationResult.ExitCode != 0)
            {
                throw new PrerequisiteException(
                    "Failed to uninstall pip metadata module",
                    ResolvingModuleType.Pip, UninstallMetadataModuleCommand, metadataModuleUninstallationResult.Error,
                    metadataModuleUninstallationResult.Output);
            }
        }

        /// <summary>
        /// Builds the -c argument for the interpreter. The project name is cleaned by the shared
        /// regex, so a null name yields metadata('') and "a'b" becomes "ab" and cannot close the
        /// single-quoted Python literal. The Python code itself uses only single quotes, so the
        /// outer double quotes can wrap it.
        /// </summary>
        private string ScriptToGetProjectMetadata(string projectName)
        {
            var safeProjectName = s_unsafeProjectNameCharactersRegex.Replace(projectName ?? string.Empty, string.Empty);
            var command = "import importlib_metadata; " +
                          $"metadata = importlib_metadata.metadata('{safeProjectName}'); " +
                          "providesExtra = metadata.get_all('Provides-Extra'); " +
                          "print(f'Provides-Extra: {providesExtra}'); " +
                          "requiresDist = metadata.get_all('Requires-Dist'); " +
                          "print(f'Requires-Dist: {requiresDist}');";

            // On non-Windows the surrounding quotes are emitted as backslash-escaped quotes,
            // because the C# literal "\\\"" produces \". On Windows they are plain double quotes.
            if (!_operatingSystemProvider.IsWindows())
            {
                return "-c \\\"" + command + "\\\"";
            }
            return "-c \"" + command + "\"";
        }

        /// <summary>
        /// Joins the OS-specific activation and the executable with &amp;&amp;, so the command runs
        /// only if activation succeeds. With venvPath "/w/env" on non-Windows the result is "source
        /// /w/env/bin/activate &amp;&amp; &lt;executable&gt; &lt;command&gt;". With "C:\w\env" on
        /// Windows it is "C:\w\env\Scripts\activate &amp;&amp; &lt;executable&gt; &lt;command&gt;".
        /// </summary>
        private string CombineCommandWithActivation(string venvPath, string command)
        {
            if (!_operatingSystemProvider.IsWindows())
            {
                return $"source {venvPath}/bin/activate && {_commandsProvider.GetExecutable()} {command}";
            }
            else
            {
                return $"{venvPath}\\Scripts\\activate && {_commandsProvider.GetExecutable()} {command}";
            }
        }

        /// <summary>
        /// Wraps a value in single quotes for bash and turns each embedded ' into '\'' (close,
        /// escaped quote, reopen), so it's becomes 'it'\''s'. Null and empty values come back as an
        /// empty string with no quotes, so they leave no word on the command line.
        /// </summary>
        private static string QuoteForBash(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value ?? string.Empty;
            }

            return "'" + value.Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Returns the deletion as a deferred action for the Disposable wrapper. The Exists check
        /// skips deletion when the script was never written.
        /// </summary>
        private Action DeleteFile(string file)
        {
            return () =>
            {
                if (_fileSystem.File.Exists(file))
                {
                    _fileSystem.DeleteFile(file, _logger);
                }
            };
        }
    }
}
