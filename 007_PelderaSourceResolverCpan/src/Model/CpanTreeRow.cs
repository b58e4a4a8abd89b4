/*
 * Turns raw indented text output into rows, one per non-empty line, each with a name, a version
 * and a nesting depth. Parse splits the text into lines. ParseLine reads the depth from the indent
 * and passes it to GetDependency, which splits the second token into name and version.
 * ToResolvedDependencyV2 then maps a row to the domain model.
 */
using System.Text.RegularExpressions;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;

namespace Peldera.SourceResolver.Cpan.Model;

public sealed class CpanTreeRow : ITextTreeRow
{
    /// <summary>
    /// A single digit anywhere in a section is enough to mark that section as the version.
    /// </summary>
    private static readonly Regex Number = new Regex(@"\d+", RegexOptions.Compiled);
    private static readonly char[] PackageNameSeparators = { '-', '_' };
    public bool ShouldBeIgnored { get; set; }
    public int Hierarchy { get; set; }
    
    public string? Name { get; init; }
    public string? Version { get; init; }
    public bool IsDevelopment { get; init; }

    /// <summary>
    /// A fresh Guid is made on every call. The null-forgiving operators hold because ParseLine
    /// always sets Name and Version.
    /// </summary>
    public ResolvedDependencyV2 ToResolvedDependencyV2(bool isDirect)
    {
        return new ResolvedDependencyV2(
            Guid.NewGuid(),
            Name!,
            Version!,
            isDirect: isDirect,
            isDevelopment: IsDevelopment,
            ResolvingModuleType.Cpan);

    }

    public static IReadOnlyCollection<CpanTreeRow> Parse(string rawOutput)
    {
        return rawOutput
            .Split(new[] { "\r\n", "\n", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
            .Select(ParseLine)
            .ToList();
    }

    private static CpanTreeRow ParseLine(string outputLine)
    {
        var line = GetHierarchyLevel(outputLine);
        return GetDependency(outputLine, line);
    }

    private static int GetHierarchyLevel(string outputLine)
    {
        // Each leading whitespace character counts as one level, so "  x (Foo-1.0)" gives 2, and a
        // tab counts the same as a space.
        return outputLine.TakeWhile(char.IsWhiteSpace).Count();
    }
    

    private static CpanTreeRow GetDependency(string outputLine, int hierarchy)
    {
        // The line needs at least two space-separated tokens after the indent. The second token is
        // taken as the bracketed package indication.
        var packageIndication = outputLine[hierarchy..].Split(" ")[1];
        var strategy = StrategyBasedOnLastSectionContainingNumbers(packageIndication);
        var packageFirstCharIndex = strategy.Length == 0 ? 0 : packageIndication.LastIndexOf(strategy, StringComparison.InvariantCulture);
        // For "(Foo-Bar-1.05)", the version "1.05" starts at 9, so the name ends at 8 and
        // Substring(1, 7) gives "Foo-Bar". With no version, "(Foo)" gives 4, which yields "Foo".
        packageFirstCharIndex = packageFirstCharIndex < 1 ? packageIndication.Length - 1 : packageFirstCharIndex - 1;

        var name = packageIndication.Substring(1, packageFirstCharIndex - 1);

        return new CpanTreeRow
        {
            Name = name,
            Version = strategy,
            Hierarchy = hierarchy,
            IsDevelopment = false
        };
    }

    private static string StrategyBasedOnLastSectionContainingNumbers(ReadOnlySpan<char> spannedVersion)
    {
        var version = spannedVersion.TrimStart('(').TrimEnd(')');
        var versionParts = version.ToString().Split(PackageNameSeparators, StringSplitOptions.RemoveEmptyEntries);
        var reversedArray = versionParts.Reverse();
        
        foreach (var part in reversedArray)
        {
            if (Number.IsMatch(part))
                return part;
        }
        
        // An empty result means no section had a digit. The index is then taken as 0, sending
        // GetDependency to its fallback branch.
        return string.Empty;
    }
}
