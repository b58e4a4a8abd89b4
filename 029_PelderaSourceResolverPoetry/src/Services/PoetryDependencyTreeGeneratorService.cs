/*
 * Produces the Poetry dependency rows for one project directory from three sources. The poetry
 * show --tree output is parsed into rows, the plain poetry show output into a version map, and the
 * dev-dependency names are read from pyproject.toml. Rows whose name is missing from the version
 * map are dropped. The rest get Version and Development set in place and are returned read-only,
 * in tree order.
 */
using System.IO.Abstractions;
using System.Collections.ObjectModel;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Poetry.Models;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;

namespace Peldera.SourceResolver.Poetry.Services;

public sealed class PoetryDependencyTreeGeneratorService : IPoetryDependencyTreeGeneratorService
{
    private readonly IPoetryCommandExecutorService _poetryCommandExecutor;
    private readonly IPoetryDependenciesVersionsParserService _poetryDependenciesVersionsParser;
    private readonly IFileSystem _fileSystem;
    private readonly CancellationToken _cancellationToken;

    public PoetryDependencyTreeGeneratorService(IPoetryCommandExecutorService poetryCommandExecutor,
        IPoetryDependenciesVersionsParserService poetryDependenciesVersionsParser,
        IFileSystem fileSystem,
        ICancellationTokenProvider cancellationTokenProvider)
    {
        _poetryCommandExecutor = poetryCommandExecutor;
        _poetryDependenciesVersionsParser = poetryDependenciesVersionsParser;
        _fileSystem = fileSystem;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    public async Task<IReadOnlyCollection<PoetryTextTreeRow>> GenerateDependencyTree(string workingDirectory)
    {
        // The two commands run one after the other and both must exit with 0; either failure
        // throws before any output is parsed.
        var commandResultDependenciesTree = await _poetryCommandExecutor.GenerateDependencyTree(workingDirectory);
        var commandResultDependenciesVersions = await _poetryCommandExecutor.GenerateDependenciesVersions(workingDirectory);
        if (commandResultDependenciesTree.ExitCode != 0 || commandResultDependenciesVersions.ExitCode != 0)
        {
            throw new GenerateDependencyTreeFailureException("Poetry dependency tree generator fail to execute command to show dependencies",
                PackageManagersDomain.ResolvingModuleType.Poetry);
        }

        var dependenciesVersions = _poetryDependenciesVersionsParser.ParseDependenciesVersions(commandResultDependenciesVersions.Output);
        var devDependencies = await GetDevDependencies(workingDirectory);

        var dependencyTree = PoetryTextTreeRow.Parse(commandResultDependenciesTree.Output);

        var filteredDependencyTree = new List<PoetryTextTreeRow>();

        foreach (var dependency in dependencyTree)
        {
            // A tree row is kept only if the plain listing printed a line for the same name; that
            // line then supplies its Version.
            if (dependenciesVersions.ContainsKey(dependency.Name))
            {
                dependency.Version = dependenciesVersions[dependency.Name];
                dependency.Development = devDependencies.Contains(dependency.Name);
                filteredDependencyTree.Add(dependency);
            }
        }

        return new ReadOnlyCollection<PoetryTextTreeRow>(filteredDependencyTree);
    }

    /// <summary>
    /// Reads pyproject.toml in the working directory. Collects keys from the line containing
    /// [tool.poetry.dev-dependencies] up to the next line whose trimmed start is '['. Blank lines
    /// are skipped, and each other line yields the text before its first '=', trimmed, so pytest =
    /// "^7.0" gives pytest.
    /// </summary>
    private async Task<ICollection<string>> GetDevDependencies(string workingDirectory)
    {
        const string devDependenciesToken = "[tool.poetry.dev-dependencies]";
        var pyprojectPath = _fileSystem.Path.Combine(workingDirectory, "pyproject.toml");
        var relevantLines = await _fileSystem.File.ReadAllLinesAsync(pyprojectPath, _cancellationToken);
        var devDependencies = new List<string>();
        var readingDevDependenciesLines = false;
        foreach (var line in relevantLines)
        {
            if (!string.IsNullOrEmpty(line) && !string.IsNullOrWhiteSpace(line))
            {
                if (line.Contains(devDependenciesToken))
                {
                    readingDevDependenciesLines = true;
                    continue;
                }

                if (readingDevDependenciesLines)
                {
                    if (line.TrimStart().StartsWith('['))
                    {
                        break;
                    }

                    devDependencies.Add(line.Split('=').First().Trim());
                }
            }
        }

        return devDependencies;
    }
}
