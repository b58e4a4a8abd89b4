/*
 * Rewrites the old '<< { ... }' task-action shorthand so its body is wrapped in a doLast block,
 * using one regex compiled at construction.
 */
using System.Text.RegularExpressions;
using Peldera.Infra;

namespace Peldera.SourceResolver.Gradle.PreProcessors;

/// <summary>
/// PreProcessor for deprecated `&lt;&lt; {}` syntax
/// <example>
/// From: &lt;&lt; { }
/// To &lt;&lt; { doLast { } }
/// </example>
/// </summary>
public sealed class DeprecatedMethodsPreProcessor : IPreProcessor
{
    private readonly Regex _preprocessorRegexTask;
    /// <summary>
    /// Balancing groups: each '{' pushes n and each '}' pops it, and (?(n)(?!)) fails while any
    /// remain, so inner captures a body with nested braces.
    /// </summary>
    private const string Pattern = @"<<\s*\{(?<inner>(?>[^{}]+|\{(?<n>)|}(?<-n>))*(?(n)(?!)))}";
    
    public DeprecatedMethodsPreProcessor()
    {
        _preprocessorRegexTask = new Regex(Pattern, RegexOptions.Multiline | RegexOptions.Compiled);
    }

    public string PreProcess(string fileContent)
    {
        if (fileContent.IsNullOrEmpty())
        {
            return fileContent;
        }

        if (!_preprocessorRegexTask.IsMatch(fileContent))
        {
            return fileContent;
        }

        // The whole match, '<<' included, is replaced, so "task a << { println 'x' }" becomes
        // "task a { doLast{ println 'x' }}".
        fileContent = _preprocessorRegexTask.Replace(fileContent, "{ doLast{${inner}}}");

        return fileContent;
    }
}
