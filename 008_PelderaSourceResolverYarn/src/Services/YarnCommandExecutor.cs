/*
 * Runs yarn and npm commands through the shared command executor to install a project's
 * dependencies, clear the yarn cache, check whether yarn responds and read the configured
 * registries. The fallback path parses a package.json text, then installs each dependency and
 * devDependency with its own `yarn add` command, either at the workspace root or inside a named
 * workspace. Packages that could not be installed are collected and returned rather than thrown.
 * Install commands are assembled by concatenating constant flags, any extra yarn arguments from
 * the scan settings, and the package name and quoted version. Names and versions are screened
 * before they go into a command, and rejected ones are reported as missing.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.Models.PackageJson;
using Peldera.SourceResolver.PackageManagersDomain.Services;
using System.IO.Abstractions;
using System.Text.RegularExpressions;

namespace Peldera.SourceResolver.Yarn.Services;

/// <inheritdoc />
public sealed class YarnCommandExecutor(
    ICommandExecutor commandExecutor,
    IExtendedLogger logger,
    IJsonFileParser jsonFileParser,
    IScanArgumentsProvider scanArgumentsProvider,
    IFileSystem fileSystem)
    : IYarnCommandExecutor
{
    /// <summary>
    /// All three flag sets pass --ignore-scripts and --non-interactive, so package lifecycle
    /// scripts do not run and yarn does not wait for input; the production variant also leaves out
    /// devDependencies.
    /// </summary>
    const string InstallCommandNoDevDependenciesParameter = "install --production --non-interactive --ignore-scripts";
    const string InstallCommandParameter = "install --non-interactive --ignore-scripts";
    const string AddCommandParameter = "add --non-interactive --parallel --network-timeout 2500 --network-concurrency 10 --ignore-scripts";

    static readonly Regex SafePackageNameRegex = new(@"^[A-Za-z0-9@/._~-]+$", RegexOptions.Compiled);
    /// <summary>
    /// Versions are accepted unless they contain one of these characters; the version is placed
    /// inside double quotes in the command, so a quote, backtick, dollar, percent or line break in
    /// it is refused.
    /// </summary>
    static readonly char[] UnsafeVersionCharacters = ['"', '`', '$', '%', '\r', '\n'];

    readonly ICommandExecutor _commandExecutor = commandExecutor;
    readonly IJsonFileParser _jsonFileParser = jsonFileParser;
    readonly IFileSystem _fileSystem = fileSystem;
    /// <summary>
    /// The scan arguments object is fetched once, at construction, and reused by every command
    /// built afterwards.
    /// </summary>
    readonly IScanArguments _scanArguments = scanArgumentsProvider.GetScanArguments();
    readonly IExtendedLogger _logger = logger;

    /// <inheritdoc />
    public async Task InstallYarnDependencies(string dirPath, bool ignoreDevDependencies)
    {
        // When no extra yarn arguments are configured, additionalArgs stays null and the
        // concatenation just leaves a trailing space, e.g. "yarn install --non-interactive
        // --ignore-scripts ".
        _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.YARN, out var additionalArgs);
        string installCommand = BuildYarnCommand(
            (ignoreDevDependencies ? InstallCommandNoDevDependenciesParameter : InstallCommandParameter) + " " +
            additionalArgs);
        var runInstallCommand = await ExecuteYarnCommand(dirPath, installCommand);

        // A non-zero exit is fatal here, unlike the per-package installs below; the exception
        // carries the command plus the error and output text so the caller can report the failed
        // build.
        if (runInstallCommand.ExitCode != 0)
        {
            _logger.Warning("Failed to build project using yarn");

            throw new BuildDependenciesHierarchyException("Failed build project using yarn",
                ResolvingModuleType.Yarn, installCommand, runInstallCommand.Error, runInstallCommand.Output);
        }
    }

    /// <inheritdoc />
    public Task<bool> IsInstalled()
    {
        // No working directory is passed; only whether the command succeeds matters, not the
        // version it prints.
        var commandRequest = new CommandRequest("yarn --version", ExecutionEnvironment.Yarn);

        return _commandExecutor.IsCommandSuccessfullyExecuted(commandRequest);
    }

    /// <inheritdoc />
    public async Task CleanYarnCache(string workingDirectory)
    {
        var commandRequest = new CommandRequest(workingDirectory, "yarn cache clean", ExecutionEnvironment.Yarn);
        var scanResult = await _commandExecutor.ExecuteCommand(commandRequest);

        // A failed cache clean is only logged at info level and the method returns normally, so
        // callers carry on.
        if (scanResult.ExitCode != 0)
        {
            _logger.Info("Failed to clean yarn cache.");
        }
    }

    /// <inheritdoc />
    public async Task<string> GetYarnRegistryInUse(string dirPath)
    {
        return await GetRegistry(dirPath, "yarn config get registry");
    }

    /// <inheritdoc />
    public async Task<string> GetNpmRegistryInUse(string dirPath)
    {
        return await GetRegistry(dirPath, "npm config get registry");
    }

    /// <inheritdoc />
    public async Task<IEnumerable<MissingPackage>> InstallMainFileDependencies(
        string workingDirectory,
        string fileContent,
        bool ignoreDevDependencies,
        bool useDefaultRegistry)
    {
        // Empty or null content yields an empty manifest; a null dependency map is treated by
        // InstallDependencies as nothing to install.
        var jsonManifest = ParsePackageJsonFile(fileContent);
        var failedToInstall = new List<MissingPackage>();

        var failedToInstallMain = await InstallMainDependencies(
            workingDirectory,
            jsonManifest?.Dependencies,
            useDefaultRegistry);

        failedToInstall.AddRange(failedToInstallMain);

        // With ignoreDevDependencies set, only the dependencies section is installed; otherwise
        // devDependencies follow with --dev and both failure lists are merged.
        if (ignoreDevDependencies)
        {
            return failedToInstall;
        }

        var failedToInstallDev = await InstallMainDependencies(
            workingDirectory,
            jsonManifest?.DevDependencies,
            useDefaultRegistry,
            true);

        failedToInstall.AddRange(failedToInstallDev);

        return failedToInstall;
    }

    /// <inheritdoc />
    public async Task<IDictionary<string, IEnumerable<MissingPackage>>> InstallWorkspacesFilesDependencies(
        string workingDirectory,
        IDictionary<string, string> workspacesFiles,
        bool ignoreDevDependencies,
        bool useDefaultRegistry)
    {
        var failedToInstall = new Dictionary<string, IEnumerable<MissingPackage>>();

        // Workspaces are processed one after another; the result is keyed by the same path strings
        // as the input, each mapping to that workspace's failed packages (an empty list when all
        // installed).
        foreach (var (path, fileContent) in workspacesFiles)
        {
            var failedToInstallWorkspace = new List<MissingPackage>();

            var jsonManifest = ParsePackageJsonFile(fileContent);
            // The workspace name is the "name" field of the manifest; without one it is the folder
            // holding the manifest, e.g. "packages/ui/package.json" gives "ui".
            var workspace = string.IsNullOrEmpty(jsonManifest.Name)
                ? _fileSystem.Path.GetFileName(_fileSystem.Path.GetDirectoryName(path))
                : jsonManifest.Name;

            var failedToInstallMain = await InstallWorkspaceDependencies(
                workingDirectory,
                workspace,
                jsonManifest.Dependencies,
                useDefaultRegistry);

            failedToInstallWorkspace.AddRange(failedToInstallMain);

            if (!ignoreDevDependencies)
            {
                var failedToInstallDev = await InstallWorkspaceDependencies(
                    workingDirectory,
                    workspace,
                    jsonManifest.DevDependencies,
                    useDefaultRegistry,
                    true);

                failedToInstallWorkspace.AddRange(failedToInstallDev);
            }

            failedToInstall.Add(path, failedToInstallWorkspace);
        }

        return failedToInstall;
    }

    PackageJsonDto ParsePackageJsonFile(string fileContent)
    {
        if (!string.IsNullOrEmpty(fileContent))
        {
            return _jsonFileParser.ParseString<PackageJsonDto>(fileContent);
        }

        return new PackageJsonDto();
    }

    static string BuildYarnCommand(string args) => "yarn " + args;

    /// <summary>
    /// Produces e.g. `&lt;installCommand&gt; &lt;extra args&gt; lodash@"^4.17.0"` for name lodash
    /// and version ^4.17.0; with no extra args the gap becomes two spaces, and a null version gives
    /// lodash@"".
    /// </summary>
    string BuildYarnCommand(string installCommand, string dependencyName, string dependencyVersion)
    {
        _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.YARN, out var additionalArgs);

        string command = $"{installCommand} {additionalArgs} {dependencyName}@\"{dependencyVersion}\"";
        return command;
    }

    /// <summary>
    /// Both checks must pass: the name against the allow-list and the version against the rejected
    /// characters. A null version is accepted.
    /// </summary>
    static bool IsSafeDependency(string dependencyName, string dependencyVersion) =>
        SafePackageNameRegex.IsMatch(dependencyName) &&
        (dependencyVersion == null || dependencyVersion.IndexOfAny(UnsafeVersionCharacters) < 0);

    Task<List<MissingPackage>> InstallMainDependencies(
        string workingDirectory,
        IDictionary<string, string> dependencies,
        bool useDefaultRegistry,
        bool isDev = false)
    {
        // -W lets yarn add packages at the workspace root; the name and version are appended later
        // for each package.
        string command = $"yarn {AddCommandParameter} -W";
        return InstallDependencies(workingDirectory, command, dependencies, useDefaultRegistry, isDev);
    }

    Task<List<MissingPackage>> InstallWorkspaceDependencies(
        string workingDirectory,
        string workspace,
        IDictionary<string, string> dependencies,
        bool useDefaultRegistry,
        bool isDev = false)
    {
        // A workspace name that fails the allow-list runs no command: every dependency in the
        // section is returned as missing, so the caller still sees them as not installed.
        if (workspace == null || !SafePackageNameRegex.IsMatch(workspace))
        {
            _logger.Warning($"Skipped yarn workspace with unsupported characters. Workspace: {workspace}");
            List<MissingPackage> skipped = dependencies?
                .Select(dependency => new MissingPackage(dependency.Key, dependency.Value, isDev))
                .ToList() ?? [];
            return Task.FromResult(skipped);
        }

        // For example, workspace ui gives `yarn workspace ui add --non-interactive ...`, which
        // runs the add inside that workspace.
        string command = $"yarn workspace {workspace} {AddCommandParameter}";
        return InstallDependencies(workingDirectory, command, dependencies, useDefaultRegistry, isDev);
    }

    async Task<List<MissingPackage>> InstallDependencies(
        string workingDirectory,
        string installCommand,
        IDictionary<string, string> dependencies,
        bool useDefaultRegistry,
        bool isDev = false)
    {
        var failedToInstall = new List<MissingPackage>();

        if (dependencies == null)
        {
            return failedToInstall;
        }

        // Flags are appended in a fixed order, --dev and then --registry, before BuildYarnCommand
        // adds the extra arguments and the package.
        if (isDev)
        {
            installCommand += " --dev";
        }

        if (useDefaultRegistry)
        {
            // Points every add at yarn's public default registry, overriding whatever registry the
            // project configures.
            installCommand += " --registry https://registry.yarnpkg.com";
        }

        // Each dependency is installed with its own command and awaited before the next, so a
        // failure only marks that package and the loop continues.
        foreach (var (name, value) in dependencies)
        {
            if (!IsSafeDependency(name, value))
            {
                failedToInstall.Add(new MissingPackage(name, value, isDev));
                _logger.Warning($"Skipped yarn dependency with unsupported characters. Dependency name: {name}");
                continue;
            }

            string command = BuildYarnCommand(installCommand, name, value);
            var scanResult = await ExecuteYarnCommand(workingDirectory, command);

            if (scanResult.ExitCode != 0)
            {
                failedToInstall.Add(new MissingPackage(name, value, isDev));
                _logger.Warning($"Failed to install yarn dependency. Dependency name: {name}; Dependency version: {value}");
            }
        }

        return failedToInstall;
    }

    Task<CommandResult> ExecuteYarnCommand(string workingDirectory, string command)
    {
        _logger.Info($"Executing `{command}` in {nameof(workingDirectory)}={workingDirectory}");

        CommandRequest commandRequest = new(workingDirectory, command, ExecutionEnvironment.Yarn);
        return _commandExecutor.ExecuteCommand(commandRequest);
    }

    async Task<string> GetRegistry(string dirPath, string command)
    {
        var commandRequest = new CommandRequest(dirPath, command, ExecutionEnvironment.Yarn);
        var commandResult = await _commandExecutor.ExecuteCommand(commandRequest);

        // Only a zero exit counts and the output is lowercased. Any failure yields an empty
        // string, which the fallback service reads as "no registry known" and so leaves the
        // project's registry in place.
        if (commandResult.ExitCode == 0)
        {
            return commandResult.Output.ToLower();
        }

        _logger.Warning($"Failed to execute Yarn command `{command}` in {nameof(dirPath)}={dirPath}");

        return string.Empty;
    }
}
