/*
 * Resolves a setuptools-based pip project inside a throwaway virtual environment.
 * ResolveDependencies creates a uniquely named venv under the temporary files path and installs
 * the dependency-tree module into it. It then installs the project, takes the project name from
 * the install output, generates a tree and reads the metadata for extras and Requires-Dist
 * entries. That tree is reported as non-development. If extras exist, the project is reinstalled
 * with them, and the second tree, minus blocks already in the first, is reported as development.
 * Failures set a status and message, and a created venv folder is disposed in the finally block.
 */
using System.Text.RegularExpressions;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.Pip.CommandExecution;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.Pip.Models;
using Peldera.SourceResolver.Pip.Parsers;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using System.IO.Abstractions;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.Pip.DependencyResolution;

internal sealed class SetupToolsResolution : IPipResolutionService
{
    private readonly IPipOutputParserProvider _pipOutputParserProvider;
    private readonly IOperatingSystemProvider _operatingSystemProvider;
    private readonly IScanArguments _scanArguments;
    private readonly IProxyBuilder _proxyBuilder;
    private readonly string _temporaryFilesPath;
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;

    public SetupToolsResolution(IPipOutputParserProvider pipOutputParserProvider,
        IOperatingSystemProvider operatingSystemProvider,
        IProjectContextProvider projectContextProvider,
        IProxyBuilder proxyBuilder,
        IExtendedLogger logger,
        IFileSystem fileSystem)
    {
        var projectContext = projectContextProvider.GetProjectContext();
        _temporaryFilesPath = projectContext.TemporaryFilesPath;
        _scanArguments = projectContext.ScanArguments;
        _pipOutputParserProvider = pipOutputParserProvider;
        _operatingSystemProvider = operatingSystemProvider;
        _proxyBuilder = proxyBuilder;
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public async Task ResolveDependencies(IDependencyResolutionService dependencyResolutionService,
        IPipCommandExecutor? commandExecutor,
        string baseDirectory,
        string manifestFilePath)
    {
        // Without an executor nothing runs: only a message is set and logged, and the resolver
        // status is left untouched.
        if (commandExecutor == null)
        {
            dependencyResolutionService.SetMessage("No Pip package manager is installed");
            _logger.Error("No Pip package manager is installed");

            return;
        }

        // A non-empty proxy is passed only as the https_proxy variable, and only to the module
        // install, the project installs and the metadata command. Null means no extra variables.
        var proxyFromCommand = _proxyBuilder.GetProxy(_scanArguments.Proxies);

        Dictionary<string, string>? proxyEnvVars = string.IsNullOrEmpty(proxyFromCommand)
            ? null
            : new Dictionary<string, string> { { "https_proxy", proxyFromCommand } };

        // Each access yields a fresh GUID, so every call gets its own venv folder.
        var virtualEnvName = GenerateVirtualEnvName;
        var virtualEnvFolder = _fileSystem.Path.Combine(_temporaryFilesPath, virtualEnvName);
        // When the manifest path is rooted, Combine returns the manifest's directory itself. For
        // example, "/repo" with "/repo/pkg/setup.py" gives "/repo/pkg".
        var baseVenvDirectory = _fileSystem.Path.Combine(baseDirectory, _fileSystem.Path.GetDirectoryName(manifestFilePath) ?? string.Empty);

        var manifestDirectoryAbsolutePath = _fileSystem.Path.GetDirectoryName(manifestFilePath) ?? ".";

        var manifestDirectoryRelativePath = manifestDirectoryAbsolutePath != "."
            ? _fileSystem.Path.GetRelativePath(baseDirectory, manifestDirectoryAbsolutePath)
            : ".";

        // Produces a dot-prefixed path relative to baseDirectory. For example, base "/repo" with
        // manifest directory "/repo/pkg" gives "./pkg" on Unix, which is used as the pip install
        // target.
        manifestDirectoryRelativePath = manifestDirectoryRelativePath != "."
            ? $".{_fileSystem.Path.DirectorySeparatorChar}{_fileSystem.Path.GetRelativePath(baseDirectory, manifestDirectoryAbsolutePath)}"
            : ".";

        // Declared outside the try so the finally block can dispose it. It stays null if
        // CreateEnvFolder throws.
        DisposableFolder? envFolder = null;

        try
        {
            envFolder = CreateEnvFolder(virtualEnvFolder);

            // The venv must exist before the module and the project are installed into it.
            await commandExecutor.CreateVirtualEnv(virtualEnvFolder, baseVenvDirectory);

            await commandExecutor.InstallPipDependencyTreeModule(proxyEnvVars, virtualEnvFolder, baseDirectory);

            // With no PYTHON entry, the parameters stay null and are passed on as null.
            _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.PYTHON, out var pipAdditionalParameters);

            // A failed install throws InstallDependenciesFailureException, which ends in one of
            // the catch blocks below.
            var dependenciesResult =
            await InstallDependencies(
                proxyEnvVars,
                commandExecutor,
                pipAdditionalParameters,
                baseDirectory,
                manifestDirectoryRelativePath,
                virtualEnvFolder);

            // The project name comes from the install output, so it must follow the install.
            var projectName = GetProjectName(dependenciesResult.Output);

            // This tree is taken before any extras are installed, so it covers only the required
            // dependencies. It is also kept for the subtraction later.
            var requiredDependenciesOutput = await commandExecutor.GenerateDependencyTree(virtualEnvFolder, baseDirectory, projectName);

            var (optionalScopes, projectRequirements) = await GetProjectMetadata(
                proxyEnvVars,
                commandExecutor,
                baseDirectory,
                projectName,
                virtualEnvFolder);

            PopulateDependencyResolution(
                dependencyResolutionService,
                projectRequirements,
                requiredDependenciesOutput.Output,
                manifestFilePath,
                false);

            // Without extras the method ends here. The finally block still disposes the venv.
            if (string.IsNullOrEmpty(optionalScopes))
            {
                return;
            }

            var installOptionsWithScopes = GetInstallOptionsWithScopes(manifestDirectoryRelativePath, optionalScopes);

            // This install's result is not read. Only its exception on failure matters.
            await InstallDependencies(
                proxyEnvVars,
                commandExecutor,
                pipAdditionalParameters,
                baseDirectory,
                installOptionsWithScopes,
                virtualEnvFolder);

            var dependenciesOutputIncludingDev =
                await commandExecutor.GenerateDependencyTree(virtualEnvFolder, baseDirectory, projectName);

            // Removes the blocks already present in the first tree, leaving only packages brought
            // in by the extras.
            var onlyDevDependenciesOutput =
                CleanDependencies(requiredDependenciesOutput.Output, dependenciesOutputIncludingDev.Output);

            PopulateDependencyResolution(
                dependencyResolutionService,
                projectRequirements,
                onlyDevDependenciesOutput,
                manifestFilePath,
                true);
        }
        catch (PackageManagerException ex)
        {
            // PackageManagerException carries its own status. Any other exception maps to
            // FailedToResolve.
            ex.Log(_logger);
            dependencyResolutionService.SetDependencyResolverStatus(ex.Status);
            dependencyResolutionService.SetMessage("Pip package manager failed - " + ex.Message);
        }
        catch (Exception ex)
        {
            _logger.Warning("SetupToolsResolution failed.", ex);
            dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
            dependencyResolutionService.SetMessage("Pip package manager failed - " + ex.Message);
        }
        finally
        {
            envFolder?.Dispose();
        }
    }

    private string GetInstallOptionsWithScopes(string manifestDirectoryRelativePath, string optionalScopes)
    {
        // Quotes are stripped first so that only the quoting chosen below remains.
        optionalScopes = optionalScopes.Replace("'", string.Empty);

        // Partial-result mode wraps the extras in single quotes. Other non-Windows runs use
        // backslash-escaped double quotes, and Windows uses plain double quotes. For example,
        // "dev,test" on Windows becomes "\"dev,test\"".
        optionalScopes = _scanArguments.ShouldResolvePartialResults
            ? "\'" + optionalScopes + "\'"
            : !_operatingSystemProvider.IsWindows()
                ? "\\\"" + optionalScopes + "\\\""
                : "\"" + optionalScopes + "\"";

        // For "." no separator is added, giving ."dev,test"; for "./pkg" the result is
        // ./pkg/"dev,test".
        return manifestDirectoryRelativePath == "."
            ? "." + optionalScopes
            : $"{manifestDirectoryRelativePath}{_fileSystem.Path.DirectorySeparatorChar}{optionalScopes}";
    }

    /// <summary>
    /// Converts an unsuccessful InstallUsingSetupTools result into
    /// InstallDependenciesFailureException. The successful result is returned so the caller can
    /// read its Output.
    /// </summary>
    private static async Task<CommandResult> InstallDependencies(
        IDictionary<string, string>? proxyEnvVars,
        IPipCommandExecutor commandExecutor,
        string? pipAdditionalParameters,
        string workingFolder,
        string options,
        string virtualEnvFolder)
    {
        var dependenciesOutput =
            await commandExecutor.InstallUsingSetupTools(
                proxyEnvVars,
                pipAdditionalParameters,
                workingFolder,
                options,
                virtualEnvFolder);

        if (!dependenciesOutput.Success)
        {
            throw new InstallDependenciesFailureException("Failed to install", ResolvingModuleType.Pip);
        }

        return dependenciesOutput;
    }

    /// <summary>
    /// Never throws. A failed command or any exception yields empty extras and an empty requirement
    /// set, so resolution goes on with no extras pass, and the direct-dependency check finds no
    /// requirement to match.
    /// </summary>
    private async Task<(string OptionalScopes, IReadOnlySet<SetupToolsRequirement> Requirements)> GetProjectMetadata(
        IDictionary<string, string>? proxyEnvVars,
        IPipCommandExecutor commandExecutor,
        string workingFolder,
        string projectName,
        string virtualEnvFolder)
    {
        try
        {
            var result =
                await commandExecutor.GetProjectMetadataFromSetupTools(proxyEnvVars, workingFolder, projectName, virtualEnvFolder);

            if (result.Success)
            {
                // The dot in the pattern does not cross newlines, so only the first Provides-Extra
                // line is used. For example, "Provides-Extra: dev" gives "dev", and a value of
                // "None" counts as no extras.
                var optionalScopes = Regex.Match(result.Output, @"Provides-Extra:\s(?<projectScopes>.*)");

                var projectScopes = optionalScopes.Success
                    ? optionalScopes.Groups["projectScopes"].Value.Trim()
                    : string.Empty;

                if (projectScopes.Equals("None", StringComparison.InvariantCultureIgnoreCase))
                {
                    projectScopes = string.Empty;
                }

                return (projectScopes, ParseProjectRequirements(result));
            }

            _logger.Warning("Failed to get project metadata. Output error: " + result.Error);

        }
        catch (Exception ex)
        {
            _logger.Warning("Exception occurred getting project metadata.", ex);
        }

        return (string.Empty, new HashSet<SetupToolsRequirement>());
    }

    /// <summary>
    /// Reads only the first Requires-Dist line. Brackets and quotes are stripped, the text is split
    /// on commas, and each entry's first space-separated token becomes the name. For example,
    /// ['requests', 'pytest ; extra == "dev"'] gives requests (not dev-only) and pytest (dev-only,
    /// since its entry contains "extra").
    /// </summary>
    private static IReadOnlySet<SetupToolsRequirement> ParseProjectRequirements(CommandResult result)
    {
        var requirements = new HashSet<SetupToolsRequirement>();

        var projectRequirements = Regex.Match(result.Output, @"Requires-Dist:\s(?<projectRequirements>.*)");

        var requires = projectRequirements.Success
            ? projectRequirements.Groups["projectRequirements"].Value.Trim()
            : string.Empty;

        if (string.IsNullOrEmpty(requires) || requires.Equals("None", StringComparison.InvariantCultureIgnoreCase))
        {
            return requirements;
        }

        requires = Regex.Replace(requires, @"[\[\]""']", string.Empty);

        var requiredArray = requires.Split(',');

        foreach (var requirement in requiredArray)
        {
            var splitted = requirement.Trim().Split(' ');
            var isDevOnly = requirement.Contains("extra");
            if (splitted.Length == 0)
            {
                continue;
            }

            requirements.Add(new SetupToolsRequirement(splitted.First(), isDevOnly));
        }

        return requirements;
    }

    private void PopulateDependencyResolution(IDependencyResolutionService dependencyResolutionService,
        IReadOnlySet<SetupToolsRequirement> requirements,
        string dependenciesOutput,
        string manifestFilePath,
        bool isDevelopment)
    {
        // Rows are marked before they are wrapped, so the result handed on already carries the
        // development flag.
        var resolvedDependencies = _pipOutputParserProvider.Parse(dependenciesOutput);

        if (isDevelopment)
        {
            MarkDependenciesAsDev(resolvedDependencies);
        }

        var resolutionResult = new DependencyServiceResolutionResult<PipTreeRow>
        {
            IsPartialResult = false,
            Dependencies = resolvedDependencies,
            ManifestFileRelativePath = manifestFilePath
        };

        // Both the non-development and development passes set FullResults, after the tree has been
        // handed to the parser provider.
        _pipOutputParserProvider.ResolveTreeDependencies(resolutionResult, dependencyResolutionService);
        dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);

        // A dependency is marked direct when the requirement set contains a SetupToolsRequirement
        // built from its name and its IsDevelopment flag.
        dependencyResolutionService.MarkDependenciesAsDirect(resolvedDependency =>
            requirements.Contains(new SetupToolsRequirement(resolvedDependency.Id.Name, resolvedDependency.IsDevelopment)));
    }

    private DisposableFolder CreateEnvFolder(string venvPath) =>
        new(venvPath, _logger, _operatingSystemProvider, _fileSystem);

    private static string GenerateVirtualEnvName => Guid.NewGuid().ToString();

    /// <summary>
    /// Takes the rest of the "Successfully built" line, then blanks out each package named on a
    /// "Collecting" line as a whole word. For example, "Successfully built mypkg six" with
    /// "Collecting six" gives "mypkg". With no match the result is empty.
    /// </summary>
    private static string GetProjectName(string output)
    {
        var projectNameMatch = Regex.Match(output, @"Successfully\s+built\s+(?<projectName>.*)");
        var dependenciesMatch = Regex.Matches(output, @"Collecting\s+(?<dependency>[^\n=\s<>+,~\*]*)");

        var projectName = projectNameMatch.Success
            ? projectNameMatch.Groups["projectName"].Value.Trim()
            : string.Empty;

        if (string.IsNullOrEmpty(projectName))
        {
            return projectName;
        }

        foreach (Match dependency in dependenciesMatch)
        {
            // The name is escaped so characters such as '.' in package names are matched
            // literally.
            projectName = Regex.Replace(projectName, @$"\b{Regex.Escape(dependency.Groups["dependency"].Value.Trim())}\b", " ");
        }

        return projectName.Trim();
    }

    private static string CleanDependencies(string simpleOutput, string devOutput)
    {
        // Splits the output into blocks, each running up to a platform newline followed by a word
        // character, so a block is a top-level line plus its indented child lines. For this reason
        // the split depends on Environment.NewLine matching the tool's output.
        var lines = Regex.Matches(simpleOutput, $"(.|{Environment.NewLine})+?(?={Environment.NewLine}\\w|\\Z)");

        foreach (Match match in Regex.Matches(devOutput, $"(.|{Environment.NewLine})+?(?={Environment.NewLine}\\w|\\Z)"))
        {
            // A dev block is removed when its trimmed text equals some block of the required tree.
            // Replace removes every occurrence of that text. For example, required "a==1" with
            // child "- b" and dev output that also contains block "c==2" leaves only the "c==2"
            // block.
            if (!string.IsNullOrEmpty(match.Value.Trim()) && lines.FirstOrDefault(p => p.Value.Trim() == match.Value.Trim()) != null && !string.IsNullOrEmpty(match.Value.Trim()))
            {
                devOutput = devOutput.Replace(match.Value, string.Empty);
            }
        }

        return devOutput;
    }

    /// <summary>
    /// Mutates the parsed rows in place.
    /// </summary>
    private static void MarkDependenciesAsDev(IEnumerable<PipTreeRow> resolvedDependencies)
    {
        foreach (var resolvedDependency in resolvedDependencies)
        {
            resolvedDependency.IsDevelopment = true;
        }
    }
}
