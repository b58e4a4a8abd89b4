/*
 * Resolves Composer dependencies for the directory holding a given file and feeds them into a
 * dependency resolution service. ResolveDependencies first runs three `show` queries: the tree,
 * all installed packages, and production-only packages. If the tree is non-empty, each tree root
 * goes to the dependencies provider and no install runs. If the tree is empty or any query throws,
 * it calls the subclass's InstallDependencies and then reruns the queries. Subclasses supply the
 * executable through ComposerPath and the install step, and can use ParseInstallCommandError to
 * turn a failed install's stderr into an exception.
 */
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Composer.Models;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;
using Peldera.SourceResolver.PackageManagersDomain.Services;
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Composer.Services;

public abstract class ComposerBaseService : IComposerService
{
    /// <summary>
    /// Captures the quoted text after `--mirror` in a `[RuntimeException]` message. The `[^-]*`
    /// allows no hyphen between the bracketed tag and `--mirror`, so any hyphen in the text between
    /// them prevents a match.
    /// </summary>
    private const string PrivateArtifactoryError = @"\[RuntimeException\][^-]*--mirror ['""](.*?)['""]";
    /// <summary>
    /// The tree query gives the hierarchy, the plain list gives installed versions for every
    /// package, and the `--no-dev` list holds production packages only, so a package missing from
    /// it is treated as dev.
    /// </summary>
    private const string ArgsToListDependenciesTree = "show --tree --format json";
    private const string ArgsToListDependenciesNoDev = "show --format json --no-dev";
    private const string ArgsToListDependencies = "show --format json";
    private readonly IComposerDependenciesProvider _composerDependenciesProvider;
    private readonly IComposerCommandExecutor _composerCommandExecutor;
    private readonly IJsonFileParser _jsonFileParser;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    /// <summary>
    /// Executable placed before the arguments of every Composer command built here; each subclass
    /// chooses it.
    /// </summary>
    protected abstract string ComposerPath { get; }

    protected ComposerBaseService(IComposerDependenciesProvider composerDependenciesProvider, IComposerCommandExecutor composerCommandExecutor, IJsonFileParser jsonFileParser, IFileSystem fileSystem, IExtendedLogger logger)
    {
        _composerDependenciesProvider = composerDependenciesProvider;
        _composerCommandExecutor = composerCommandExecutor;
        _jsonFileParser = jsonFileParser;
        _fileSystem = fileSystem;
        _logger = logger;
    }

    /// <summary>
    /// The base version always throws, so a concrete service must override it before it can be
    /// asked whether Composer is available.
    /// </summary>
    public virtual Task<bool> IsInstalled()
    {
        throw new NotImplementedException("IsInstalled should implemented on concrete implementation.");
    }

    public async Task ResolveDependencies(IDependencyResolutionService dependencyResolutionService, string fullFilePath)
    {
        // When GetDirectoryName returns null, the working directory becomes empty and
        // composer.json is combined with that empty path.
        var workingDirectory = _fileSystem.Path.GetDirectoryName(fullFilePath) ?? string.Empty;
        var path = _fileSystem.Path.Combine(workingDirectory, "composer.json");
        await _fileSystem.RemoveBomEncode(path);

        ComposerCommandResults commandResults;

        // Any exception here, including a non-zero exit from one of the three queries, is only
        // logged. Control then falls through to installing, so a failing pre-install query never
        // ends resolution by itself.
        try
        {
            commandResults = await GetCommandResults(workingDirectory);

            if (InstallNotNeeded(commandResults))
            {
                PopulateDependencyResolutionService(dependencyResolutionService, commandResults);
                _logger.Info("Dependencies resolved without running install.");
                return;
            }
        } catch (Exception e)
        {
            _logger.Warning("Failed to resolve dependencies without running install.", e);
        }

        // Exceptions from the install step or from the second round of queries are not caught here
        // and reach the caller.
        await InstallDependencies(workingDirectory);

        commandResults = await GetCommandResults(workingDirectory);

        PopulateDependencyResolutionService(dependencyResolutionService, commandResults);
    }

    /// <summary>
    /// Only the tree is checked: a non-empty tree counts as proof that packages are installed,
    /// whatever the two flat lists hold.
    /// </summary>
    private static bool InstallNotNeeded(ComposerCommandResults commandResults)
    {
        return commandResults.DependenciesTree.Any();
    }

    /// <summary>
    /// The object initializer awaits the three queries in order: tree, then production, then all.
    /// The first one that throws stops the rest from running.
    /// </summary>
    private async Task<ComposerCommandResults> GetCommandResults(string workingDirectory)
    {
        var commandResults = new ComposerCommandResults
        {
            DependenciesTree = await GetDependenciesTree(workingDirectory),
            ProdDependencies = await GetProdDependencies(workingDirectory),
            AllDependencies = await GetAllDependencies(workingDirectory)
        };
        return commandResults;
    }

    protected abstract Task InstallDependencies(string workingDirectory);

    private void PopulateDependencyResolutionService(
        IDependencyResolutionService dependencyResolutionService,
        ComposerCommandResults composerCommandResults)
    {
        // The dictionary is created once per call and shared by all roots, so within one
        // resolution the provider can spot an id it already added under another root.
        var extractedDependencies = new Dictionary<ResolvedDependencyId, ResolvedDependencyV2>();

        foreach (var dependency in composerCommandResults.DependenciesTree)
        {
            _composerDependenciesProvider.ResolveDependency(dependency, composerCommandResults, dependencyResolutionService, extractedDependencies);
        }
    }

    private async Task<IReadOnlyList<ComposerDependency>> GetDependenciesTree(string workingDirectory)
    {
        // An empty result is only logged and still returned. For the tree query, that empty result
        // is what makes InstallNotNeeded false and sends ResolveDependencies to the install path.
        var commandResult = await GetDependenciesTree(ComposerPath, workingDirectory);

        if (commandResult.Dependencies.IsNullOrEmpty())
        {
            _logger.Info("Did not found any dependencies installed");
        }

        return commandResult.Dependencies;
    }

    private async Task<IReadOnlyList<ComposerDependency>> GetAllDependencies(string workingDirectory)
    {
        var commandResult = await GetDependenciesList(ComposerPath, workingDirectory, ArgsToListDependencies);

        if (commandResult.Dependencies.IsNullOrEmpty())
        {
            _logger.Info("Did not found any dependencies installed");
        }

        return commandResult.Dependencies;
    }

    private async Task<IReadOnlyList<ComposerDependency>> GetProdDependencies(string workingDirectory)
    {
        var commandResult = await GetDependenciesList(ComposerPath, workingDirectory, ArgsToListDependenciesNoDev);

        if (commandResult.Dependencies.IsNullOrEmpty())
        {
            _logger.Info("Did not found any dependencies installed");
        }

        return commandResult.Dependencies;
    }

    /// <summary>
    /// Stderr decides the exception type. When the mirror pattern matches, the captured address
    /// becomes a line `Can't access address: &lt;address&gt;` in a
    /// PrivateArtifactoryInaccessibleException. Otherwise an InstallDependenciesFailureException
    /// carries the command, stderr and stdout. For example, stderr `[RuntimeException] Failed to
    /// clone, --mirror 'mirror1'` yields the line `Can't access address: mirror1`.
    /// </summary>
    protected static Exception ParseInstallCommandError(CommandResult processOutput, string command)
    {
        var match = Regex.Match(processOutput.Error, PrivateArtifactoryError);
        if (!match.Success)
        {
            return new InstallDependenciesFailureException(
                $"Failed to install Composer dependencies",
                ResolvingModuleType.Composer,
                command,
                processOutput.Error,
                processOutput.Output);
        }

        var privateRepoList = match.Groups[1].Captures.Select(x => $"Can't access address: {x.Value}");
        return new PrivateArtifactoryInaccessibleException(
            $"Failed to install Composer dependencies {Environment.NewLine}{string.Join(Environment.NewLine, privateRepoList)}",
            ResolvingModuleType.Composer,
            command,
            processOutput.Error,
            processOutput.Output);
    }

    private async Task<ComposerShowOutput> GetDependenciesTree(string composerPath, string workingDirectory)
    {
        // A non-zero exit throws with the tree arguments attached. The base flow catches that
        // throw before install but not after it.
        var commandResult = await _composerCommandExecutor.ExecuteComposerCommand(workingDirectory, composerPath, ArgsToListDependenciesTree);

        if (commandResult.ExitCode != 0)
        {
            throw new BuildDependenciesHierarchyException(
                $"Failed getting composer tree",
                ResolvingModuleType.Composer,
                ArgsToListDependenciesTree,
                commandResult.Error,
                commandResult.Output);
        }

        return ParseDependenciesTreeOutput(commandResult.Output);
    }

    private ComposerShowOutput ParseDependenciesTreeOutput(string output)
    {
        // Output that is empty or that the parser does not accept as a JSON object becomes an
        // empty dependency list instead of a parse error.
        if (!string.IsNullOrEmpty(output) && _jsonFileParser.IsJsonObject(output))
        {
            return _jsonFileParser.ParseString<ComposerShowOutput>(output);
        }

        return new ComposerShowOutput { Dependencies = new List<ComposerDependency>() };
    }

    private async Task<ComposerShowOutput> GetDependenciesList(string composerPath, string workingDirectory, string commandArgs)
    {
        // Shared by the full-list and production-only queries. The exception records which
        // argument string failed.
        var commandResult = await _composerCommandExecutor.ExecuteComposerCommand(workingDirectory, composerPath, commandArgs);

        if (commandResult.ExitCode != 0)
        {
            throw new BuildDependenciesHierarchyException(
                $"Failed getting composer dependencies list",
                ResolvingModuleType.Composer,
                commandArgs,
                commandResult.Error,
                commandResult.Output);
        }

        return ParseDependenciesListOutput(commandResult.Output);
    }

    private ComposerShowOutput ParseDependenciesListOutput(string output)
    {
        // Same rule as the tree parser: empty or non-object output gives an empty list.
        if (!string.IsNullOrEmpty(output) && _jsonFileParser.IsJsonObject(output))
        {
            return _jsonFileParser.ParseString<ComposerShowOutput>(output);
        }

        return new ComposerShowOutput { Dependencies = new List<ComposerDependency>() };
    }
}
