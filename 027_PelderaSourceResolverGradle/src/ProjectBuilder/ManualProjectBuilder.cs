/*
 * Finds modules by parsing settings file lines. Each include statement, including continuation
 * lines that start with a quote or comma, yields module names, and findProject or
 * project(...).name alias lines map them to real paths. For each name, build.gradle and then
 * build.gradle.kts are tried under basePath, or under basePath's parent for includeFlat modules.
 * Failing that, a custom name from the settings reader or a path from IGradleService is used. Only
 * modules whose build file exists on disk enter the map, which then goes through the shared
 * include/ignore filtering.
 */
using System.IO.Abstractions;
using System.Text.RegularExpressions;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Gradle.Services;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Gradle.ProjectBuilder;

/// <summary>
/// Class that parses settings file content to get build file path for the modules
/// </summary>
public sealed class ManualProjectBuilder : BaseProjectBuilder
{
    #region constants

    /// <summary>
    /// Greedy, so it spans from the first to the last single quote on a line; "include ':a', ':b'"
    /// gives "':a', ':b'", which is later split on commas.
    /// </summary>
    private const string RegexModuleExtractor = @"(\'(.*)\')";
    /// <summary>
    /// Double-quote form; both match lists are concatenated and only the first match is used,
    /// single-quoted matches first.
    /// </summary>
    private const string RegexModuleExtractorQuotes = @"(\""(.*)\"")";
    /// <summary>
    /// {0} takes an escaped alias; the pattern captures the path of a project(':x:y').name =
    /// 'alias' line without its leading colons. The opening and closing delimiters must be the
    /// same.
    /// </summary>
    private const string RegexModulePathExtractorByAliasTemplate = @"(find)?Project\((?<d1>'''|""""""|['""/]):*(?<path>.*)\k<d1>\).name\s*=\s*(?<d2>'''|""""""|['""/]){0}\k<d2>";
    /// <summary>
    /// path stops before the last colon inside the parentheses: project(':a:b').name = 'c' gives
    /// path 'a' and name 'c'.
    /// </summary>
    private const string RegexModuleAliasExtractor = @"(find)?Project\((?<d1>'''|""""""|['""/]):*(?<path>.*):.*\k<d1>\).name\s*=\s*(?<d2>'''|""""""|['""/])(?<name>.*)\k<d2>";
    /// <summary>
    /// {0} takes an escaped module name; a line with includeFlat followed by that name marks the
    /// module as flat.
    /// </summary>
    private const string RegexIncludeFlatModule = @"includeFlat\s.*({0}).*";

    #endregion
    
    private readonly IGradleService _gradleService;
    private readonly IGradleSettingsFileReader _settingsFileReader;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    
    private readonly Regex _regexModuleExtractor;
    private readonly Regex _regexModuleExtractorQuotes;
    private readonly IScanArguments _scanArguments;

    public ManualProjectBuilder(
        IGradleService gradleService,
        IGradleSettingsFileReader settingsFileReader, 
        IFileSystem fileSystem,
        IExtendedLogger logger,
        IScanArgumentsProvider scanArgumentsProvider) 
        : base(gradleService, scanArgumentsProvider, logger)
    {
        _gradleService = gradleService;
        _settingsFileReader = settingsFileReader;
        _fileSystem = fileSystem;
        _logger = logger;

        _regexModuleExtractor = new Regex(RegexModuleExtractor, RegexOptions.Compiled);
        _regexModuleExtractorQuotes = new Regex(RegexModuleExtractorQuotes, RegexOptions.Compiled);
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public override int Order => 1;
    
    public override async Task<Maybe<GradleProject>> GetProjectModules(string projectDirectory, string basePath, string settingsPath, bool useWrapper = false)
    {
        var modules = new Dictionary<string, string>();

        var settingsFileContent = new List<string>();
        
        // Without a settings path the content stays empty, but the method still continues when an
        // include list is set, and ManageModules resolves those names.
        if (!string.IsNullOrEmpty(settingsPath))
        {
            var settingsFilePath = _fileSystem.Path.Combine(projectDirectory, settingsPath);
            
            _logger.Debug("Settings file: " + settingsFilePath);
            
            settingsFileContent = (await _settingsFileReader.ReadSettingsFileContent(settingsFilePath)).ToList();
        }
        
        // With nothing to parse and nothing requested, the result is an empty project rather than
        // None.
        if (!settingsFileContent.Any() && _scanArguments.GradleModulesToInclude.IsNullOrEmpty())
        {
            return GradleProject.Empty().ToMaybe();
        }
            
        // Trimming keeps one element per line, so the indexes point into settingsFileContent
        // itself; includeBuild lines are filtered out.
        var includeLineIndexes = settingsFileContent.Select(x => x.TrimStart()).Select((value, index) => (value, index))
            .Where(elem => IsModuleToInclude(elem.value))
            .Select(i => i.index);

        var findProjectLines = GetFindProjectLines(settingsFileContent);
            
        foreach (var includeLineIndex in  includeLineIndexes)
        {
            var includeLinesOffset = 0;
            // Follows include statements spread over several lines: after "include ':a'," a next
            // line starting with "':b'" advances the offset, so ':b' is read too.
            do
            {
                var stringValue = settingsFileContent[includeLineIndex + includeLinesOffset].Replace("\r", string.Empty);

                var matches = _regexModuleExtractor.Matches(stringValue)
                    .Concat(_regexModuleExtractorQuotes.Matches(stringValue))
                    .Where(m => m.Success);
                
                if (matches.Any())
                {
                    // For "include ':app', ':lib:core'" this strips the quotes and leading colon,
                    // splits on commas and trims spaces, quotes and colons from each part, giving
                    // 'app' and 'lib:core'.
                    var matchedModule = matches
                        .First()
                        .Value
                        .Replace("\"", string.Empty)
                        .Trim('\'')
                        .TrimStart(':')
                        .Trim(' ')
                        .Split(',')
                        .Select(s => s.Trim(" ':'".ToCharArray()))
                        .ToList();

                    foreach (var name in matchedModule)
                    {
                        // The project path in the findProject line must equal the name exactly;
                        // the first line that matches is used.
                        var findProjectLine = findProjectLines.FirstOrDefault(line => Regex.IsMatch(line, $@"Project\((?<d>'''|""""""|['""/]):*{Regex.Escape(name)}\k<d>\)", RegexOptions.IgnoreCase)) ?? string.Empty;
                        // If the found line does not fit the alias pattern, the include name
                        // itself is resolved.
                        var matchAlias = Regex.Match(findProjectLine, RegexModuleAliasExtractor, RegexOptions.IgnoreCase);
                        
                        _logger.Debug($"[{name}] matched ModuleAlias: {matchAlias.Success}");
                        
                        if (matchAlias.Success)
                        {
                            // project(':a:b').name = 'c' gives 'a:c'; project(':b').name = 'c'
                            // leaves path empty and gives 'c'.
                            var aliasRealPath = matchAlias.Groups["path"].Value.IsNullOrEmpty()
                                ? matchAlias.Groups["name"].Value ?? ""
                                : matchAlias.Groups["path"].Value + ":" + matchAlias.Groups["name"].Value;
                            await AddModule(projectDirectory, basePath, settingsFileContent, aliasRealPath, modules, useWrapper);
                        }
                        else
                        {
                            await AddModule(projectDirectory, basePath, settingsFileContent, name, modules, useWrapper);
                        }
                    }
                }

                // Stops at the last line so the look-ahead below never indexes past the end.
                if (settingsFileContent.Count - 1 == includeLineIndex + includeLinesOffset)
                {
                    break;
                }
                
                // FirstOrDefault gives '\0' for a blank line, which is not in the continuation set
                // and so ends the statement.
                var nextLineFirstChar = settingsFileContent[includeLineIndex + includeLinesOffset + 1]
                    .Replace("\r", string.Empty)
                    .TrimStart(" \r\n\t".ToCharArray()).FirstOrDefault();

                if ("\"',".ToCharArray().Contains(nextLineFirstChar))
                {
                    includeLinesOffset++;
                }
                else
                {
                    break;
                }
                
            } while (true);
        }
        
        var workingDirectory = _fileSystem.Path.Combine(projectDirectory, basePath);
        return (await ManageModules(projectDirectory, useWrapper, workingDirectory, modules)).ToMaybe();
    }

    /// <summary>
    /// Matches 'findProject' or 'project' at the start of a trimmed line, case-sensitively.
    /// </summary>
    private static IEnumerable<string> GetFindProjectLines(IEnumerable<string> settingsFileContent)
    {
        return settingsFileContent
            .Select(line => line.TrimStart())
            .Where(line => line.StartsWith("findProject") || line.StartsWith("project"));
    }

    /// <summary>
    /// includeBuild must be rejected explicitly because it also starts with 'include'; includeFlat
    /// lines pass and are parsed like include lines.
    /// </summary>
    private static bool IsModuleToInclude(string value) => !value.StartsWith("includeBuild") && value.StartsWith("include");
    
    /// <summary>
    /// Records the module only when its build file exists under projectDirectory; a later name that
    /// resolves to the same key overwrites the earlier entry.
    /// </summary>
    private async Task AddModule(
        string projectDirectory,
        string basePath,
        IEnumerable<string> settingsFileContent,
        string moduleName,
        IDictionary<string, string> modules,
        bool useWrapper)
    {
        _logger.Debug("ModuleName: " + moduleName);
        var buildFile = await GetBuildFile(settingsFileContent, projectDirectory, basePath, moduleName, useWrapper);

        var buildPath = _fileSystem.Path.Combine(projectDirectory, buildFile);
        
        if (_fileSystem.File.Exists(buildPath))
        {
            modules[moduleName] = buildFile;
        }
        else
        {
            _logger.Warning($"Could not find build file for: {moduleName} path: {buildPath}");
        }
    }
    
    /// <summary>
    /// Returns a build file path relative to projectPath, trying the standard names before
    /// GetCustomBuildFile.
    /// </summary>
    private async Task<string> GetBuildFile(
        IEnumerable<string> settingsContent,
        string projectPath,
        string basePath,
        string module,
        bool useWrapper)
    {
        module = GetRealModuleName(module, settingsContent);
        
        _logger.Debug($"RealModuleName: {module}");
        // first, try default build path
        var moduleIncludeFlat = string.Format(RegexIncludeFlatModule, Regex.Escape(module));
        var includeFlatRegex = new Regex(moduleIncludeFlat, RegexOptions.Compiled);
        // A module counts as flat if any settings line has includeFlat followed by its name.
        var isFlatModule = settingsContent.Any(s => includeFlatRegex.IsMatch(s));
        var buildFileNames = new List<string> { "build.gradle", "build.gradle.kts" };
        
        foreach (var buildFileName in buildFileNames)
        {
            var buildFileElements = !isFlatModule
                ? new List<string> { basePath }
                : new List<string> { _fileSystem.Path.GetDirectoryName(basePath)! };
            
            // Colons become directories: basePath 'app' with module 'lib:core' tries
            // 'app/lib/core/build.gradle'; a flat module under basePath 'apps/web' uses
            // 'apps/lib/core/build.gradle'.
            buildFileElements.AddRange(module.Split(':'));
            buildFileElements.Add(buildFileName);
            var possibleBuildPath = _fileSystem.Path.Combine(buildFileElements.ToArray());
            var possibleFullPath = _fileSystem.Path.Combine(projectPath, possibleBuildPath);
            
            if (_fileSystem.File.Exists(possibleFullPath))
            {
                _logger.Debug($"{possibleFullPath} exists");
                return possibleBuildPath;
            }
        }
        
        // here return custom module
        _logger.Debug($"Trying to find custom build file for {module}");
        var customBuildFile = await GetCustomBuildFile(projectPath, basePath, module, settingsContent, isFlatModule, useWrapper);
        _logger.Debug($"Custom build file: {customBuildFile}");
        return customBuildFile;
    }

    private string GetRealModuleName(string module, IEnumerable<string> settingsContent)
    {
        var findProjectLines = GetFindProjectLines(settingsContent);

        // Only the last segment is looked up as an alias: 'lib:core' finds project(':x:y').name =
        // 'core' and becomes 'x:y'.
        var moduleAlias = module.Split(':').Last();
        var moduleModulePathExtractorByAliasTemplate = string.Format(RegexModulePathExtractorByAliasTemplate, Regex.Escape(moduleAlias));
        var regexModuleAliasExtractor = new Regex(moduleModulePathExtractorByAliasTemplate, RegexOptions.IgnoreCase);

        // The first matching line wins; with no match the module name is returned unchanged.
        var modulePathExtractorByAlias = findProjectLines.Select(line => regexModuleAliasExtractor.Match(line)).FirstOrDefault(match => match.Success);
        
        if (modulePathExtractorByAlias is { Success: true })
        {
            module = modulePathExtractorByAlias.Groups["path"].Value;
            _logger.Debug($"ModulePathExtractorByAlias: {module}");
        }

        return module;
    }

    private async Task<string> GetCustomBuildFile(
        string projectPath,
        string basePath,
        string module,
        IEnumerable<string> settingsContent,
        bool isFlatModule,
        bool useWrapper)
    {
        // A custom name from the settings is joined under the module directory; without one, the
        // Gradle service result is returned as it is.
        var customBuildFile = _settingsFileReader.GetModuleCustomBuildFileName(settingsContent, module);

        if (string.IsNullOrWhiteSpace(customBuildFile))
        {
            var workingDirectoryPath = _fileSystem.Path.Combine(projectPath, basePath);
            customBuildFile = await _gradleService.GetBuildFile(workingDirectoryPath, projectPath, module, useWrapper);

            if (!string.IsNullOrWhiteSpace(customBuildFile))
            {
                return customBuildFile;
            }
        }
        
        // Same layout as GetBuildFile: basePath 'app', module 'lib:core' and name 'core.gradle'
        // give 'app/lib/core/core.gradle'.
        var buildFileElements = !isFlatModule
            ? new List<string> { basePath }
            : new List<string> { _fileSystem.Path.GetDirectoryName(basePath)! };
        
        buildFileElements.AddRange(module.Split(':'));
        buildFileElements.Add(customBuildFile!);

        return _fileSystem.Path.Combine(buildFileElements.ToArray());
    }
}
