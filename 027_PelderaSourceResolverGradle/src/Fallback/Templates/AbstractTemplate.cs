/*
 * Rewrites Gradle build scripts from a template that a subclass supplies, first the root script
 * and then each module's script. Each script has its brackets cleaned and is then parsed. Its
 * top-level nodes are sorted into buildscript content, dependencies, ext and def variables,
 * apply-plugin lines and plugins blocks, and each is rendered as indented text lines. Buildscript
 * content fills the inner placeholders during parsing, the root collections fill the root
 * placeholders afterwards, and any leftover inner placeholders are blanked before the file is
 * overwritten. Dependencies whose variable is missing from the collected variable map are dropped
 * along the way.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Gradle.Fallback.Models;
using Peldera.SourceResolver.Gradle.Fallback.Parser;
using Peldera.SourceResolver.Gradle.Models;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Gradle.Fallback.Templates;

public abstract class AbstractTemplate : IFallbackTemplate
{
    /// <summary>
    /// Read once at construction, so every read and write in every run of this instance uses the
    /// same scan cancellation token.
    /// </summary>
    private readonly CancellationToken _cancellationToken;
    private readonly IDependenciesCleaner _dependenciesCleaner;
    private readonly IExtendedLogger _logger;
    private readonly IGradleParserService _parserService;
    private readonly IFileSystem _fileSystem;

    protected AbstractTemplate(IGradleParserService parserService, IDependenciesCleaner dependenciesCleaner, IFileSystem fileSystem, ICancellationTokenProvider cancellationTokenProvider, IExtendedLogger logger)
    {
        _parserService = parserService;
        _dependenciesCleaner = dependenciesCleaner;
        _fileSystem = fileSystem;
        _logger = logger;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    /// <summary>
    /// The root script is written into workingDirectory from the content passed in, under the
    /// module name "main". Each module script is read from and written back to projectDirectory
    /// joined with its ManifestFile. Modules are handled one at a time in enumeration order, so an
    /// exception part way leaves the earlier files already rewritten.
    /// </summary>
    public async Task ApplyTemplate(string projectDirectory, string workingDirectory, string fileContent, IEnumerable<GradleModule> modules)
    {
        var buildFile = _fileSystem.Path.Combine(workingDirectory,"build.gradle");
        await GenerateFallbackTemplate(buildFile, fileContent, "main");
        foreach (var module in modules)
        {
            buildFile = _fileSystem.Path.Combine(projectDirectory, module.ManifestFile);
            // Lines are re-joined with '\n', so parsing and substitution see one newline
            // convention whatever line endings the file had.
            fileContent = await GetFileContent(buildFile);
            await GenerateFallbackTemplate(buildFile, fileContent, module.Name);
        }
    }

    protected abstract Task<string> ReadFallbackTemplate();

    /// <summary>
    /// Splits each collected line on '=' and keeps only lines with exactly one '='. Block braces,
    /// bare names and values containing a second '=' are therefore skipped. A "def " is removed
    /// from the key and double quotes are stripped from the value, but single quotes stay. Example:
    /// `    def libVersion = "1.2"` gives key "libVersion" and value "1.2", while `    lib = '3.0'`
    /// gives value "'3.0'". TryAdd keeps the first definition, and ext lines are added before def
    /// lines, so an ext value wins over a def of the same name.
    /// </summary>
    protected virtual Dictionary<string, string> GenerateVariablesPairs(IEnumerable<string> extVars, IEnumerable<string> defVars)
    {
        var variablesKeyPair = new Dictionary<string, string>();
        var allVars = new List<string>();
        allVars.AddRange(extVars);
        allVars.AddRange(defVars);
        foreach (var variable in allVars)
        {
            var keyValuePair = variable.Split('=');
            if (keyValuePair.Length == 2)
            {
                if (keyValuePair[0].Trim().Contains("def "))
                {
                    keyValuePair[0] = keyValuePair[0].Replace("def ", string.Empty);
                }

                variablesKeyPair.TryAdd(keyValuePair[0].Trim(), keyValuePair[1].Trim().Replace("\"", ""));
            }
        }

        return variablesKeyPair;
    }

    private async Task<string> GetFileContent(string buildFile)
    {
        var fileContentList =  await _fileSystem.File.ReadAllLinesAsync(buildFile, _cancellationToken);
        var fileContent = string.Join('\n', fileContentList);
        return fileContent;
    }

    /// <summary>
    /// The template returned by the parse already holds the buildscript content. This method fills
    /// the root placeholders, blanks inner placeholders that are left because the script had no
    /// buildscript node, and overwrites buildFile in place.
    /// </summary>
    protected virtual async Task GenerateFallbackTemplate(string buildFile, string fileContent, string moduleName)
    {
        var (extVars,
                defVars,
                variablesKeyPair,
                applyPlugins,
                corePlugins,
                newFileContent,
                dependencies) =
            await ParseGradleFile(fileContent);

        newFileContent = ReplaceRootPlaceholders(applyPlugins, corePlugins, dependencies, defVars, extVars, newFileContent);

        newFileContent = RemoveInnerPlaceHolders(newFileContent);
        await  _fileSystem.File.WriteAllTextAsync(buildFile, newFileContent, _cancellationToken);
    }

    /// <summary>
    /// Returns, in order: ext lines, def lines, the merged variable map, apply-plugin lines,
    /// plugins lines, the partly filled template and the filtered root dependencies. CleanBrackets
    /// runs first, so "${name}" reaches the parser and the variable lookups as "$name". The
    /// template is read before the node loop because a buildscript node substitutes into it at
    /// once.
    /// </summary>
    protected async Task<(List<string>, List<string>, Dictionary<string, string>, List<string>, List<string>, string, List<string>)> ParseGradleFile(string fileContent)
    {

        fileContent = _dependenciesCleaner.CleanBrackets(fileContent);
        var rootNode = _parserService.Parse(fileContent);

        var dependencies = new List<string>();
        var extVars = new List<string>();
        var defVars = new List<string>();
        var applyPlugins = new List<string>();
        var corePlugins = new List<string>();

        var newFileContent = await ReadFallbackTemplate();

        var variablesKeyPair = new Dictionary<string, string>();

        foreach (var node in rootNode.Children)
        {
            // Exact names are checked first; other nodes are classified by substring in this
            // order, so a name containing both "ext" and "def" counts as ext. A node matching none
            // of the cases is left out of the output.
            switch (node.Name)
            {
                case "buildscript":
                    (newFileContent, variablesKeyPair) = ExtractBuildScript(node, newFileContent);
                    break;
                case "dependencies":
                    ExtractDependencies(node, dependencies);
                    break;
                default:
                {
                    if (node.Name.Contains("apply plugin:"))
                    {
                        applyPlugins.Add(node.Name);
                    }
                    else if (node.Name.Contains("ext"))
                    {
                        ExtractExtVariables(node, extVars);
                    }
                    else if (node.Name.Contains("def"))
                    {
                        // A top-level def is kept as its raw node name with no indentation, while
                        // ext and plugin lines carry the four-space prefix.
                        defVars.Add(node.Name);
                    }
                    else if (node.Name.Contains("plugins"))
                    {
                        ExtractPlugins(node, corePlugins);
                    }

                    break;
                }
            }
        }

        // Root variables are merged behind the buildscript ones: a name already defined in
        // buildscript keeps its buildscript value, and only a warning is logged.
        var variablesKeyPairs = GenerateVariablesPairs(extVars, defVars);
        foreach (var keyValuePair in variablesKeyPairs)
        {
            if (variablesKeyPair.ContainsKey(keyValuePair.Key))
            {
                _logger.Warning($"Variable: {keyValuePair.Key} already exists, will skip the addition");
            }
            else
            {
                variablesKeyPair.Add(keyValuePair.Key, keyValuePair.Value);
            }
        }

        // Root dependencies are checked against the merged map, so a version variable defined only
        // inside buildscript still keeps its dependency.
        var finalDependencies = _dependenciesCleaner.RemoveDependenciesWithUndefinedVariables(dependencies, variablesKeyPair).ToList();
        return (extVars, defVars, variablesKeyPair, applyPlugins, corePlugins, newFileContent, finalDependencies);
    }

    /// <summary>
    /// Renders buildscript content one level deeper than root content: dependencies and ext lines
    /// get eight spaces and def lines get four. Its dependencies are filtered only against
    /// variables defined inside this block. The eight-space prefix is passed on so the cleaner
    /// recognises this level's closing braces. Children other than dependencies, ext and def are
    /// not copied.
    /// </summary>
    private (string, Dictionary<string, string>) ExtractBuildScript(GradleNode node, string newFileContent)
    {
        const string prefix = "        ";
        var buildScriptDependencies = new List<string>();
        var buildScriptExtVars = new List<string>();
        var buildScriptDefVars = new List<string>();

        foreach (var child in node.Children)
        {
            if (child.Name == "dependencies")
            {
                ExtractDependencies(child, buildScriptDependencies, prefix);
            }
            else if (child.Name.Contains("ext"))
            {
                ExtractExtVariables(child, buildScriptExtVars, prefix);
            }
            else if (child.Name.Contains("def"))
            {
                // prefix[4..] is the last four characters of the prefix, that is four spaces.
                buildScriptDefVars.Add(prefix[4..] + child.Name);
            }
        }

        var variablesKeyPair = GenerateVariablesPairs(buildScriptExtVars, buildScriptDefVars);


        newFileContent = ReplaceInnerPlaceholders(_dependenciesCleaner.RemoveDependenciesWithUndefinedVariables(buildScriptDependencies, variablesKeyPair, prefix), buildScriptDefVars, buildScriptExtVars, newFileContent);
        return (newFileContent, variablesKeyPair);
    }

    /// <summary>
    /// Walks the tree depth first. A child with children becomes a "name{" line, its own children
    /// follow four spaces deeper, and a "}" closes it at the child's indentation. Example with the
    /// default prefix: X with leaf child Y gives "    X{", "        Y", "    }". The cleaner and
    /// the exclusion reader both rely on that exact closing line.
    /// </summary>
    private static void ExtractDependencies(GradleNode node, ICollection<string> dependencies, string prefix = "    ")
    {
        foreach (var child in node.Children)
        {
            if (child.Children.Any())
            {
                dependencies.Add(prefix + child.Name + "{");
                ExtractDependencies(child, dependencies, "    " + prefix);
                dependencies.Add(prefix + "}");
            }
            else
            {
                dependencies.Add(prefix + child.Name);
            }
        }
    }

    /// <summary>
    /// A leaf such as `ext.libVersion = '1.0'` is one assignment: every "ext." is removed, giving `
    /// libVersion = '1.0'`, which GenerateVariablesPairs can pair. For an ext block only the
    /// children are emitted, not the block's own name, and they are nested the same way as
    /// dependencies.
    /// </summary>
    private static void ExtractExtVariables(GradleNode node, ICollection<string> extVars, string prefix = "    ")
    {
        if (!node.Children.Any())
        {
            var name = node.Name.Replace("ext.", string.Empty);
            extVars.Add(prefix + name);
            return;
        }
        foreach (var child in node.Children)
        {
            
            if (child.Children.Any())
            {
                extVars.Add(prefix + child.Name + "{");
                ExtractExtVariables(child, extVars, "    " + prefix);
                extVars.Add(prefix + "}");
            }
            else
            {
                extVars.Add(prefix + child.Name);
            }
        }
    }

    /// <summary>
    /// Same flattening as ExtractDependencies, applied to the children of a plugins block; the
    /// block's own name is not emitted.
    /// </summary>
    private static void ExtractPlugins(GradleNode node, ICollection<string> plugins, string prefix = "    ")
    {
        foreach (var child in node.Children)
        {
            if (child.Children.Any())
            {
                plugins.Add(prefix + child.Name + "{");
                ExtractPlugins(child, plugins, "    " + prefix);
                plugins.Add(prefix + "}");
            }
            else
            {
                plugins.Add(prefix + child.Name);
            }
        }
    }


    /// <summary>
    /// Every occurrence of the token becomes the lines joined with '\n'. An empty list removes the
    /// token but leaves the rest of its template line.
    /// </summary>
    private static string Replace(string content, string oldValue, IEnumerable<string> stringsList)
    {
        return content.Replace(oldValue, string.Join('\n', stringsList));
    }

    /// <summary>
    /// A token missing from the template simply drops that collection from the output.
    /// </summary>
    private static string ReplaceRootPlaceholders(List<string> applyPlugins, List<string> corePlugins,
        IEnumerable<string> dependencies, IEnumerable<string> defVars, IEnumerable<string> extVars, string newFileContent)
    {
        newFileContent = Replace(newFileContent, "@applyPlugin", applyPlugins);
        newFileContent = Replace(newFileContent, "@plugins", corePlugins);
        newFileContent = Replace(newFileContent, "@dependencies", dependencies);
        newFileContent = Replace(newFileContent, "@definitions", defVars);
        newFileContent = Replace(newFileContent, "@variables", extVars);
        return newFileContent;
    }

    private static string ReplaceInnerPlaceholders(IEnumerable<string> innerDependencies, IEnumerable<string> innerDefVars,
        IEnumerable<string> innerExtVars, string newFileContent)
    {
        newFileContent = Replace(newFileContent, "@innerDependencies", innerDependencies);
        newFileContent = Replace(newFileContent, "@innerDefinitions", innerDefVars);
        newFileContent = Replace(newFileContent, "@innerVariables", innerExtVars);
        return newFileContent;
    }

    /// <summary>
    /// Needed when the script had no buildscript node: ReplaceInnerPlaceholders never ran, and the
    /// raw tokens would otherwise end up in the written script.
    /// </summary>
    private static string RemoveInnerPlaceHolders(string newFileContent)
    {
        newFileContent = newFileContent.Replace("@innerDependencies", string.Empty);
        newFileContent = newFileContent.Replace("@innerDefinitions", string.Empty);
        newFileContent = newFileContent.Replace("@innerVariables", string.Empty);
        return newFileContent;
    }
}
