/*
 * Drops dependency lines whose variable is missing from a given map, taking whole braced blocks
 * with them. Before parsing, it also rewrites "${name}" references to "$name".
 */
using System.Text.RegularExpressions;

namespace Peldera.SourceResolver.Gradle.Fallback.Templates;

public sealed class DependenciesCleaner : IDependenciesCleaner
{
    private const string DependencyVariablePattern = @"\$\{?(?<var>.*?)[\'\""\}]"; //$variable, ${variable}, "$variable", '$variable' , "${variable}"
    private const string DependencyVariableWithBracketsPattern = @"\$\{(?<var>.*?)\}";

    /// <summary>
    /// Lines are checked in order; a line is kept if it has no '$' or if its variable is in the
    /// map. The captured name runs from after the '$' (and an optional '{') to the first quote or
    /// closing brace. When a dropped line ends with '{', later lines are dropped until one equals
    /// prefix + "}". Example: "    X $v{", "        Y", "    }" with v undefined loses all three
    /// lines.
    /// </summary>
    public IEnumerable<string> RemoveDependenciesWithUndefinedVariables(IEnumerable<string> dependencies, IDictionary<string,string> variables, string prefix = "    ")
    {
        var skip = false;
        var finalDeps = new List<string>();
        foreach (var dependencyLine in dependencies)
        {
            if (skip && dependencyLine.Equals(prefix + "}"))
            {
                skip = false;
                continue;
            }
            if (!skip)
            {
                if (dependencyLine.Contains('$'))
                {
                    var innerMatch = Regex.Match(dependencyLine, DependencyVariablePattern).Groups["var"];

                    var variable = innerMatch.Success ? innerMatch.Value : string.Empty;

                    if (!variables.ContainsKey(variable))
                    {
                        if (dependencyLine.Trim().EndsWith('{'))
                        {
                            skip = true;
                        }
                        continue;
                    }
                }
                finalDeps.Add(dependencyLine);
            }
        }
        // Trim(',') strips commas from both ends of that line.
        if (finalDeps.Count > 0)
        {
            // remove last , char
            finalDeps[finalDeps.Count-1] = finalDeps[finalDeps.Count - 1].Trim(',');
        }
        return finalDeps;
    }


    /// <summary>
    /// Example: "g:a:${libVersion}" becomes "g:a:$libVersion"; only braces inside a matched
    /// "${...}" are removed.
    /// </summary>
    public string CleanBrackets(string fileContent)
    {
        return Regex.Replace(fileContent,  DependencyVariableWithBracketsPattern, 
            m => RemoveBrackets(m.Value));
    }

    //Removes brackets from the full match when using $stories as params
    private static string RemoveBrackets(string text)
    {
        foreach (var bracket in new[]{'{','}'})
        {
            text = text.Replace(bracket.ToString(), string.Empty);
        }
        return text;
    }
}
