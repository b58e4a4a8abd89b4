/*
 * Converts each build script's dependencies into a Maven project XML instead of rewriting the
 * Gradle file. The shared parse supplies the filtered dependency lines and the variable map. Each
 * line is matched against the named-argument or quoted-coordinate form, a following braced block
 * is read as exclusions, and "$name" versions are resolved from the map. The project is serialized
 * and written as pom.xml beside the build script, which is left unchanged. Lines matching no
 * pattern are only logged.
 */
using System.IO.Abstractions;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Gradle.Fallback.Parser;
using Peldera.SourceResolver.Gradle.Fallback.Templates.FallbackToMaven.Dtos;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;

namespace Peldera.SourceResolver.Gradle.Fallback.Templates.FallbackToMaven;

public sealed class MavenTemplate : AbstractTemplate
{
    /// <summary>
    /// Matches the named-argument form, such as group: 'org', name: 'lib', version: '1.0'. Each
    /// value must close with the quote that opened it, and the version part is optional. Values may
    /// contain '$' and braces, so variable versions pass through.
    /// </summary>
    private const string IncludeDependencyPatternMultiArg =
        @"group\s*:\s*(?<del1>['""])(?<group>[a-zA-Z0-9$][a-zA-Z0-9${}.-]*)\k<del1>" +
        @"\s*,\s*name\s*:\s*(?<del2>['""])(?<artifact>[a-zA-Z0-9$][a-zA-Z0-9${}.-]*)\k<del2>" +
        @"(\s*,\s*version\s*:\s*(?<del3>['""])(?<version>[a-zA-Z0-9$][a-zA-Z0-9${}.-]*)\k<del3>)?";

    /// <summary>
    /// Matches one quoted coordinate such as 'org:lib' or "org:lib:$libVersion"; the optional third
    /// part is the version.
    /// </summary>
    private const string IncludeDependencyPatternSingleArg = @"(?<del>['""])(?<group>[a-zA-Z0-9$][a-zA-Z0-9${}.-]*):(?<artifact>[a-zA-Z0-9$][a-zA-Z0-9${}.-]*)(:(?<version>[a-zA-Z0-9$][a-zA-Z0-9${}.-]*))?\k<del>";

    /// <summary>
    /// Matches exclude arguments such as group: 'org', module: 'lib', with ':' or '=' as separator;
    /// at least one whitespace character must follow the comma.
    /// </summary>
    private const string ExcludeDependencyPattern =
        @"group\s*[:=]\s*(?<del1>['""])(?<group>[a-zA-Z0-9$][a-zA-Z0-9${}.-]*)\k<del1>" +
        @",\s+module\s*[:=]\s*(?<del2>['""])(?<artifact>[a-zA-Z0-9$][a-zA-Z0-9${}.-]*)\k<del2>";

    /// <summary>
    /// Kept here as separate copies because the base class holds its own privately.
    /// </summary>
    private readonly CancellationToken _cancellationToken;
    private readonly IFileSystem _fileSystem;

    private readonly IExtendedLogger _logger;

    private readonly List<Regex> _excludeDependencyPatterns;
    private readonly List<Regex> _includeDependencyPatterns;

    public MavenTemplate(IGradleParserService parserService, IDependenciesCleaner dependenciesCleaner, IFileSystem fileSystem, ICancellationTokenProvider cancellationTokenProvider, IExtendedLogger logger) : base(parserService, dependenciesCleaner, fileSystem, cancellationTokenProvider, logger)
    {
        _fileSystem = fileSystem;
        _logger = logger;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
        // The named-argument form is tried first, and the first match wins.
        _includeDependencyPatterns =
        [
            new Regex(IncludeDependencyPatternMultiArg, RegexOptions.Compiled),
            new Regex(IncludeDependencyPatternSingleArg, RegexOptions.Compiled)
        ];

        _excludeDependencyPatterns =
        [
            new Regex(ExcludeDependencyPattern, RegexOptions.Compiled)
        ];
    }

    /// <summary>
    /// The output is XML, so no text template is needed. The empty string only gives
    /// ParseGradleFile something to substitute into, and that text is discarded.
    /// </summary>
    protected override Task<string> ReadFallbackTemplate()
    {
        return Task.FromResult(string.Empty);
    }

    /// <summary>
    /// Replaces the whole output step: only the variable map and the dependency lines from the
    /// parse are used.
    /// </summary>
    protected override async Task GenerateFallbackTemplate(string buildFile, string fileContent, string moduleName)
    {
        var (_,
                _,
                variablesKeyPair,
                _,
                _,
                _,
                dependencies) =
            await ParseGradleFile(fileContent);

        var allDependencies = ParseDependencies(dependencies, variablesKeyPair);

        // Example: module ":app:core" gives the project name "-app-core"; the root is named
        // "main".
        var mavenPom = new MavenProject(moduleName.Replace(":","-"))
        {
            Dependencies = allDependencies.ToList()
        };

        var serializer = new XmlSerializer(typeof(MavenProject));

        await using var sww = new Utf8StringWriter();
        await using XmlWriter writer = XmlWriter.Create(sww, new XmlWriterSettings {Async = true, Indent = true, Encoding = Encoding.UTF8, NewLineChars = "\n"});
        serializer.Serialize(writer, mavenPom);
        var xml = sww.ToString();

        var newBuildFile = Path.Combine(_fileSystem.Path.GetDirectoryName(buildFile) ?? string.Empty, "pom.xml");
        await _fileSystem.WriteFileAsync(newBuildFile, xml, _cancellationToken);
    }

    /// <summary>
    /// idx is passed by reference so that GetExclusions consumes a dependency's exclusion block. It
    /// leaves idx on the block's closing line, and the loop step moves past it. Closing lines not
    /// consumed this way, and any unmatched lines, only produce warnings.
    /// </summary>
    private IEnumerable<MavenDependency> ParseDependencies(IReadOnlyList<string> dependencies, IReadOnlyDictionary<string,string> variables)
    {
        var parsedDependencies = new List<MavenDependency>();

        for (var idx = 0; idx < dependencies.Count; idx++)
        {
            var dependency = dependencies[idx];
            var matched = false;
            foreach (var regex in _includeDependencyPatterns)
            {
                var match = regex.Match(dependency);
                if (match.Success)
                {
                    var group = match.Groups["group"].Value;
                    var artifact = match.Groups["artifact"].Value;

                    var version = GetVersion(variables, match);

                    var parsedDependency = new MavenDependency(group, artifact, version);

                    var exclusions = GetExclusions(dependencies, ref idx);

                    parsedDependency.AddExclusions(exclusions);

                    parsedDependencies.Add(parsedDependency);

                    matched = true;
                    break;
                }
            }

            if (!matched)
            {
                _logger.Warning($"Failed to parse dependency: {dependency}");
            }
        }

        return parsedDependencies;
    }

    /// <summary>
    /// Does anything only when the current line ends with '{'. It then reads line by line until the
    /// first line that is "}" after trimming, turns each matching exclude line into an exclusion
    /// and logs the rest.
    /// </summary>
    private IEnumerable<MavenDependencyExclusion> GetExclusions(IReadOnlyList<string> dependencies, ref int index)
    {
        var exclusions = new List<MavenDependencyExclusion>();

        if (index < dependencies.Count && dependencies[index].Trim().EndsWith('{'))
        {
            index++;
            var dependency = dependencies[index];
            while (dependency.Trim() != "}")
            {
                var matched = false;
                foreach (var regex in _excludeDependencyPatterns)
                {
                    var match = regex.Match(dependency);
                    if (match.Success)
                    {
                        var group = match.Groups["group"].Value;
                        var artifact = match.Groups["artifact"].Value;

                        exclusions.Add(new MavenDependencyExclusion(group, artifact));

                        matched = true;
                        break;
                    }
                }

                if (!matched)
                {
                    _logger.Warning($"Failed to parse exclusion: {dependency}");
                }

                dependency = dependencies[++index];
            }
        }

        return exclusions;
    }

    /// <summary>
    /// A version starting with '$' is looked up with '$', braces and spaces trimmed. Example:
    /// "$libVersion", with libVersion mapped to "'1.2'", yields "1.2". An unknown variable keeps
    /// the raw "$libVersion", and a missing version group gives an empty string.
    /// </summary>
    private static string? GetVersion(IReadOnlyDictionary<string, string> variables, Match variableMatch)
    {
        var version = variableMatch.Groups["version"].Value;
        if (version.StartsWith('$'))
        {
            var variable = version.Trim('{', '}', '$', ' ');
            if (variables.TryGetValue(variable, out var variableValue))
            {
                version = variableValue.Trim('\'');
            }
        }

        return version;
    }
}
