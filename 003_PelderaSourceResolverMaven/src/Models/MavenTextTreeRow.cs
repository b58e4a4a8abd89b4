/*
 * Parses mvn dependency:tree text output into rows carrying coordinates, scope, indentation depth
 * and a potential-private flag. Parse drops the first line. Each remaining line gets its depth
 * from the position of its branch prefix and its coordinates from a regex. ToResolvedDependencyV2
 * turns a row into a Maven dependency and derives the development flag from scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;

namespace Peldera.SourceResolver.Maven.Models;

public sealed class MavenTextTreeRow : ITextTreeRow
{
    private static readonly string[] MavenDependencyTreeDependencyOutputPrefix = new[] { "+- ", "\\- " };
    /// <summary>
    /// Needs groupId, artifactId, at least one middle segment, then version and scope. Example:
    /// org.a:b:jar:1.2:compile gives GroupId org.a, ArtifactId b, Version 1.2 and Scope compile.
    /// </summary>
    private static readonly Regex DependencyRegex = new("(?<GroupId>[^(\\s:]+):(?<ArtifactId>[^(\\s:]+)(:[^(\\s:]+)+:(?<Version>[^(\\s:]+):(?<Scope>\\S+)");

    private string ArtifactId { get; set; }
    private string GroupId { get; set; }
    private string Scope { get; set; }
    private string Version { get; set; }
    public int Hierarchy { get; set; }
    public bool ShouldBeIgnored { get; set; }
    public bool PotentialPrivate { get; set; }

    public ResolvedDependencyV2 ToResolvedDependencyV2(bool isDirect)
        => ResolvedDependencyCreatorV2.CreateMaven(Guid.NewGuid(), GroupId, ArtifactId, Version, isDirect,
            MavenResolution.IsDevelopmentScope(Scope), PotentialPrivate, ResolvingModuleType.Maven);

    /// <summary>
    /// Splitting on both \n and the platform newline handles LF and CRLF output. Empty lines are
    /// removed, and the first remaining line is skipped, so it is never parsed as a dependency.
    /// </summary>
    public static IReadOnlyCollection<MavenTextTreeRow> Parse(Dictionary<string, string> potentialPrivate,
        string rawOutput)
        => rawOutput
            .Split(new[] { "\n", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
            .Skip(1)
            .Select(outputLine => ParseLine(potentialPrivate, outputLine))
            .ToList();

    private static MavenTextTreeRow ParseLine(IReadOnlyDictionary<string, string> potentialPrivate, string outputLine)
    {
        // This runs before the regex match, so a line with neither branch prefix throws here.
        var lineHierarchyLevel = GetHierarchyLevel(outputLine);

        var dependencyInfo = DependencyRegex.Match(outputLine);
        var packageName = dependencyInfo.Groups["GroupId"].Value + ":" + dependencyInfo.Groups["ArtifactId"].Value;

        // Keys are groupId:artifactId. An empty value flags every version as potentially private;
        // otherwise only the matching version is flagged. Example: g:a mapped to 1.0 flags g:a 1.0
        // but not g:a 2.0.
        var isPotentialPrivate = potentialPrivate.TryGetValue(packageName, out var found) &&
                                 (found == string.Empty || found == dependencyInfo.Groups["Version"].Value);

        var mavenTextTreeRow = new MavenTextTreeRow
        {
            GroupId = dependencyInfo.Groups["GroupId"].Value,
            ArtifactId = dependencyInfo.Groups["ArtifactId"].Value,
            Version = dependencyInfo.Groups["Version"].Value,
            Scope = dependencyInfo.Groups["Scope"].Value,
            Hierarchy = lineHierarchyLevel,
            PotentialPrivate = isPotentialPrivate
        };

        return mavenTextTreeRow;
    }

    /// <summary>
    ///     The hierarchy can be determined by the length ofthe prefix used for dependencies e.g. +- meaning one hierarchy
    ///     level higher
    /// </summary>
    private static int GetHierarchyLevel(string outputLine)
    {
        // IndexOf returns -1 for an absent prefix, so Max yields the position of whichever prefix
        // appears. Example: a line with \- at index 3 gives 3 + 3 = 6, and a top-level +- line
        // gives 3.
        var indexWithPrefix = MavenDependencyTreeDependencyOutputPrefix.Max(outputLine.IndexOf);
        if (indexWithPrefix < 0)
        {
            throw new Exception(
                $"Failed to parse maven raw dependency line. expected to start with one of: {string.Join(",", MavenDependencyTreeDependencyOutputPrefix)}. got: {outputLine}");
        }

        var prefixLength = MavenDependencyTreeDependencyOutputPrefix.Max(s => s.Length);

        return indexWithPrefix + prefixLength;
    }
}
