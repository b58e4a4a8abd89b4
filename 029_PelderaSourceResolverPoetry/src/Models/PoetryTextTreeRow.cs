/*
 * Parses Poetry's text dependency-tree output into flat rows, each with a name and a nesting
 * depth, and turns a row into a resolved dependency. Parse splits the output into lines and drops
 * the virtualenv and Python-version notices. A line with no branch marker becomes a depth-0 root;
 * a line with a marker becomes a child whose depth comes from the marker's column. Parse leaves
 * Version, Development and ShouldBeIgnored unset.
 */
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;

namespace Peldera.SourceResolver.Poetry.Models;

public sealed class PoetryTextTreeRow :ITextTreeRow
{
    /// <summary>
    /// Each marker is four characters long, and the depth formula counts one level per four columns
    /// of indentation.
    /// </summary>
    private const int LengthPrefix = 4;
    
    private const string PoetryDependencyTreePrefixDependencyV1 = "|-- ";
    private const string PoetryDependencyTreePrefixLastDependencyV1 = "`-- ";
    private const string PoetryDependencyTreePrefixDependencyV2 = "├── ";
    private const string PoetryDependencyTreePrefixLastDependencyV2 = "└── ";

    public bool ShouldBeIgnored { get; set; }
    
    public int Hierarchy { get; set; }
 
    public string Name { get; set; }
 
    public string Version { get; set; }
    
    public bool Development { get; set; }

    public ResolvedDependencyV2 ToResolvedDependencyV2(bool isDirect)
    {
        // A new Guid is made on each call, so converting the same row twice gives two different
        // ids.
        return new ResolvedDependencyV2(id: Guid.NewGuid(), name: Name, version: Version, isDirect: isDirect, isDevelopment: Development, resolvingModuleType: ResolvingModuleType.Poetry);
    }

    public static IReadOnlyCollection<PoetryTextTreeRow> Parse(string rawOutput)
    {
        // Splitting on both "\n" and the platform newline handles LF and CRLF output, and empty
        // lines are removed before they reach ParseLine.
        return rawOutput
            .Split(["\n", Environment.NewLine], StringSplitOptions.RemoveEmptyEntries)
            .Where(ShouldIncludeLine)
            .Select(ParseLine)
            .ToList();
    }

    private static PoetryTextTreeRow ParseLine(string outputLine)
    {
        var hierarchyLevel = GetHierarchyLevel(outputLine);
 
        if (hierarchyLevel != -1)
        {
            return GetChildDependency(outputLine, hierarchyLevel);
        }
 
        return GetRootDependency(outputLine);
    }
    
    private static int GetHierarchyLevel(string line)
    {
        // Returns the column of a marker found in the line, or -1 only when none of the four
        // markers occur. A top-level child such as "├── certifi" gives 0.
        var resultV1 = Math.Max(
            line.IndexOf(PoetryDependencyTreePrefixDependencyV1, StringComparison.Ordinal),
            line.IndexOf(PoetryDependencyTreePrefixLastDependencyV1, StringComparison.Ordinal)
        );

        var resultV2 = Math.Max(
            line.IndexOf(PoetryDependencyTreePrefixDependencyV2, StringComparison.Ordinal),
            line.IndexOf(PoetryDependencyTreePrefixLastDependencyV2, StringComparison.Ordinal)
        );

        return Math.Max(resultV1, resultV2);
    }
    
    private static PoetryTextTreeRow GetRootDependency(string outputLine)
    {
        // The name is the first space-separated token. The version and any text after it are
        // dropped, so Version stays null.
        var lineParts = outputLine.Split(" ");

        return new PoetryTextTreeRow
        {
            Name = lineParts[0],
            Hierarchy = 0,
        };
    }

    private static PoetryTextTreeRow GetChildDependency(string outputLine, int hierarchy)
    {
        // Skips past the marker to reach the name. For example, "│   └── idna <4" has its marker
        // at 4, so the text from 8 on gives the name "idna".
        var lineParts = outputLine.Substring(hierarchy + LengthPrefix, outputLine.Length - hierarchy - LengthPrefix)
            .Split(" ");

        return new PoetryTextTreeRow
        {
            Name = lineParts[0],
            Hierarchy = hierarchy == 1
                ? hierarchy
                : (hierarchy / LengthPrefix) + 1,
        };
    }
    
    private static bool ShouldIncludeLine(string line)
    {
        return !line.StartsWith(Constants.PoetryVirtualEnvCreationMessage) &&
               !line.StartsWith(Constants.PythonUsing);
    }
}
