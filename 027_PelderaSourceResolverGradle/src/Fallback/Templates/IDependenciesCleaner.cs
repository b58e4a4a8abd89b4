/*
 * Contract for filtering dependency strings against a variable dictionary, with a prefix
 * defaulting to DefaultTab, and for cleaning brackets in text.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver.Gradle.Fallback.Templates;

public interface IDependenciesCleaner
{
    IEnumerable<string> RemoveDependenciesWithUndefinedVariables(
        IEnumerable<string> dependencies,
        IDictionary<string, string> variables,
        string prefix = Constants.DefaultTab);

    string CleanBrackets(string fileContent);
}
