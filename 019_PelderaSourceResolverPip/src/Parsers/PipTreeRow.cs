/*
 * Parses text dependency tree output into rows of name, version and indentation level, and turns a
 * row into a resolved pip dependency. Root lines have the form "name==version"; child lines start
 * with "- " at some column.
 */
using System.Linq;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;
using Environment = System.Environment;
using StringSplitOptions = System.StringSplitOptions;

namespace Peldera.SourceResolver.Pip.Parsers;

public sealed class PipTreeRow : ITextTreeRow
{
    private const string PipDependencyTreeDependencyOutputPrefix = "- ";
    public int Hierarchy { get; set; }
    public string Name { get; init; }
    public string Version { get; init; }
    public bool IsDevelopment { get; set; }
    public bool ShouldBeIgnored { get; set; }


    public ResolvedDependencyV2 ToResolvedDependencyV2(bool isDirect)
    {
        return new ResolvedDependencyV2(
            Guid.NewGuid(),
            Name,
            Version, isDirect,
            IsDevelopment,
            ResolvingModuleType.Pip);
    }

    /// <summary>
    /// Splitting on both "\n" and the platform newline, with empty entries removed, handles either
    /// line ending without producing blank rows.
    /// </summary>
    public static IReadOnlyCollection<PipTreeRow> Parse(string rawOutput) => rawOutput
        .Split(["\n", Environment.NewLine], StringSplitOptions.RemoveEmptyEntries)
        .Select(ParseLine)
        .ToList();

    private static PipTreeRow ParseLine(string outputLine)
    {
        var hierarchy = GetHierarchyLevel(outputLine);

        return hierarchy != 0
            ? GetChildDependency(outputLine, hierarchy)
            : GetRootDependency(outputLine);
    }

    /// <summary>
    /// The level is the column where "- " first appears, not a count of nesting steps; a line
    /// without it gets -1, which is clamped to 0 and treats the line as a root.
    /// </summary>
    private static int GetHierarchyLevel(string outputLine) =>
        Math.Max(
            outputLine.IndexOf(PipDependencyTreeDependencyOutputPrefix, StringComparison.Ordinal), 
            0
        );

    private static PipTreeRow GetRootDependency(string outputLine)
    {
        // Root lines are expected as "name==version"; for example, "requests==2.31.0" gives name
        // "requests" and version "2.31.0".
        var dependencyDetails = outputLine.Split("==");

        return new PipTreeRow
        {
            Name = dependencyDetails[0],
            Version = dependencyDetails[1],
            Hierarchy = 0
        };
    }

    private static PipTreeRow GetChildDependency(string outputLine, int hierarchy)
    {
        // The slice skips the indentation and the "- ". For example, "  - urllib3 [required:
        // >=1.21, installed: 2.0.7]" has level 2, giving the name "urllib3" and, from the last
        // token with ']' trimmed, the version "2.0.7".
        var cleanOutputLine = outputLine[(hierarchy + PipDependencyTreeDependencyOutputPrefix.Length) ..];
        var splitDependencyOutput = cleanOutputLine.Split(" ");

        return new PipTreeRow
        {
            Name = splitDependencyOutput[0].Trim(),
            Version = splitDependencyOutput[^1].TrimEnd(']'),
            Hierarchy = hierarchy
        };
    }
}
