/*
 * Rebuilds a Go manifest's requirements one module at a time. It collects every requirement from
 * the original text, from both parenthesised require blocks and single require lines. It then
 * overwrites the manifest with those directives removed and runs go get for each name and version,
 * so Go adds them back one by one. A failing go get is logged, and the loop moves on to the next
 * requirement. The graph service writes the original text back afterwards.
 */
using System.IO.Abstractions;
using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.GoModules.CommandExecutor;
using Peldera.SourceResolver.Infrastructure.FileSystem;

namespace Peldera.SourceResolver.GoModules.GraphGenerator;

public sealed class GoModulesFallbackService : IGoModulesFallbackService
{
    /// <summary>
    /// Accepts only letters, digits and the characters . _ ~ / + -. It also matches an empty
    /// string, so a missing name or version passes this check.
    /// </summary>
    private static readonly Regex SafeArgumentRegex = new("^[A-Za-z0-9._~/+\\-]*$");

    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;
    private readonly IGoModulesCommandExecutor _goModulesCommandExecutor;

    public GoModulesFallbackService(
        IGoModulesCommandExecutor goModulesCommandExecutor,
        IFileSystem fileSystem,
        IExtendedLogger logger)
    {
        _logger = logger;
        _fileSystem = fileSystem;
        _goModulesCommandExecutor = goModulesCommandExecutor;
    }

    public async Task ApplyFallbackSystem(string manifestFilePath, string originalFileContent)
    {
        // go get runs in the manifest's folder; the null-forgiving operator assumes the path has a
        // directory part.
        var workdir = _fileSystem.Path.GetDirectoryName(manifestFilePath)!;
        var dependencies = GetDependencies(originalFileContent);
        // Requirements come from the text passed in, not from disk, so the manifest can be cleared
        // before any go get runs.
        CleanDependenciesFromFile(manifestFilePath, originalFileContent);

        foreach (var dependency in dependencies)
        {
            // Splits on single spaces, so "github.com/a/b v1.2.3 // indirect" gives name
            // github.com/a/b and version v1.2.3, and the trailing comment is ignored.
            var dependencyItems = dependency.Split(" ");
            var name = dependencyItems.ElementAtOrDefault(0)?.Trim() ?? string.Empty;
            var version = dependencyItems.ElementAtOrDefault(1)?.Trim() ?? string.Empty;
            if (!SafeArgumentRegex.IsMatch(name) || !SafeArgumentRegex.IsMatch(version))
            {
                _logger.Info("Skipped go dependency with unexpected characters. Dependency name: " + name + "; Dependency version: " + version);
                continue;
            }

            var result = await _goModulesCommandExecutor.InstallDependency(workdir, name, version);
            if (result.ExitCode != 0)
            {
                _logger.Info("Failed to install go dependency. Dependency name: " + name + "; Dependency version: " + version);
            }
        }
    }

    private static IEnumerable<string> GetDependencies(string originalFileContent)
    {
        var dependencies = new List<string>();
        GetDependenciesFromRequiredGroups(originalFileContent, dependencies);
        // Both extractors read the same original text, so entries from blocks come first in the
        // list and entries from single lines follow.
        GetDependenciesFromRequiredLines(originalFileContent, dependencies);

        return dependencies;
    }

    private static void GetDependenciesFromRequiredLines(string originalFileContent, ICollection<string> dependencies)
    {
        // Matches require at the start of a line when a space, tab or parenthesis follows, and
        // captures up to the line end or an opening parenthesis. For "require (" the capture is
        // blank and is dropped below.
        var dependenciesFromRequiredLine = Regex.Matches(originalFileContent, "(?m)^[ \\t]*require(?=[ \\t(])(?<dependencies>[^\n\\(]*)");
        foreach (Match match in dependenciesFromRequiredLine)
        {
            if (match.Groups.TryGetValue("dependencies", out var dependencyMatches))
            {
                var dependency = dependencyMatches.Value.Trim();
                if (!string.IsNullOrEmpty(dependency))
                {
                    dependencies.Add(dependency);
                }
            }
        }
    }

    private static void GetDependenciesFromRequiredGroups(string originalFileContent, ICollection<string> dependencies)
    {
        // Captures everything between "require (" and the first closing parenthesis after it.
        var dependenciesFromRequiredGroup = Regex.Matches(originalFileContent, "require\\s*\\((?<dependencies>[^\\)]*)\\)");
        foreach (Match match in dependenciesFromRequiredGroup)
        {
            if (match.Groups.TryGetValue("dependencies", out var dependenciesGroups))
            {
                // Each match is one line of the block; indentation and blank lines disappear after
                // trimming.
                var packages = Regex.Matches(dependenciesGroups.Value, "[^\n]*");
                foreach (Match package in packages)
                {
                    var packageValue = package.Value.Trim();
                    if (!string.IsNullOrEmpty(packageValue))
                    {
                        dependencies.Add(packageValue);
                    }
                }
            }
        }
    }

    private void CleanDependenciesFromFile(string manifestFilePath, string originalFileContent)
    {
        // Blocks are removed first because the single-line pattern would also match "require ("
        // and strip only the keyword, leaving the parenthesised list behind.
        var content = Regex.Replace(
            originalFileContent,
            "require\\s*\\([^\\)]*\\)",
            string.Empty);

        content = Regex.Replace(
            content,
            "(?m)^[ \\t]*require(?=[ \\t(])[^\n\\(]*",
            string.Empty);

        // Overwrites the manifest in place; only the require directives are gone, and every other
        // directive stays as it was.
        _fileSystem.WriteFile(manifestFilePath, content);
    }
}
