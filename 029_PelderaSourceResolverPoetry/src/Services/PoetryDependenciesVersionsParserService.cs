/*
 * Turns the text of a poetry show listing into a name-to-version map, one entry per line with at
 * least two tokens.
 */
using System.Text.RegularExpressions;

namespace Peldera.SourceResolver.Poetry.Services;

public sealed class PoetryDependenciesVersionsParserService : IPoetryDependenciesVersionsParserService
{
    public IDictionary<string, string> ParseDependenciesVersions(string dependencies)
    {
        var dependenciesVersions = new Dictionary<string, string>();
        string[] separators = ["\r\n", "\n", Environment.NewLine];
        var dependenciesLines = dependencies
            .Split(separators, StringSplitOptions.RemoveEmptyEntries)
            .Where(ShouldIncludeLine);
        foreach (var dependency in dependenciesLines)
        {
            // Runs of whitespace collapse to one space, so "requests    2.31.0  HTTP library"
            // splits into requests, 2.31.0, HTTP, library. A second token of (!) makes the third
            // token the version. A repeated name makes Add throw.
            var parts = Regex.Replace(dependency, @"\s+", " ").Split(' ');

            if (parts.Length >= 2)
            {
                var name = parts[0];
                var version = parts[1];
                if (version == "(!)")
                {
                    version = parts[2];
                }

                dependenciesVersions.Add(name, version);
            }
        }

        return dependenciesVersions;
    }

    private bool ShouldIncludeLine(string line)
    {
        return !line.StartsWith("Creating virtualenv ")
               && !line.StartsWith("Using python");
    }
}
