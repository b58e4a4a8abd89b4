/*
 * Turns Gradle build script text into a GradleNode tree under a fixed root, with one node per
 * statement or block header and block contents as children. Parse strips comments through the
 * keyed preprocessor, trims spaces at line edges and drops empty lines. It then scans the text
 * once, buffering characters and holding two flags, one for a pending block header and one for a
 * finished line.
 */
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Autofac.Features.Indexed;
using Peldera.SourceResolver.Gradle.Fallback.Models;
using Peldera.SourceResolver.Gradle.PreProcessors;

namespace Peldera.SourceResolver.Gradle.Fallback.Parser;

public sealed class GradleParserService : IGradleParserService
{
    private readonly IPreProcessor _commentsPreProcessor;

    private const string WhiteSpacesAtBeginOfLineRegex = @"^ +";
    private const string WhiteSpacesAtEndOfLineRegex = @" +$";
    private const string EmptyLineRegex = @"^\n";
    
    /// <summary>
    /// Resolves the comments preprocessor by its key once at construction; CleanFileContent uses it
    /// on every Parse.
    /// </summary>
    public GradleParserService(IIndex<string, IPreProcessor> preProcessors)
    {
        _commentsPreProcessor = preProcessors["CommentsPreProcessor"];
    }
    
    /// <summary>
    /// Example: the three lines dependencies {, implementation 'x' and } give RootNode &gt;
    /// dependencies &gt; implementation 'x'. The closing brace flushes the inner line and returns
    /// to the root.
    /// </summary>
    public GradleNode Parse(string fileContent)
    {
        fileContent = CleanFileContent(fileContent);

        TextReader reader = new StringReader(fileContent);
        var rootNode = new GradleNode("RootNode", parent: null);
        GradleNode currentNode = rootNode;
        var sb = new StringBuilder();
        var beginBlock = false;
        var endOfLine = false;
        while (reader.Peek() > 0)
        {
            var ch = (char)reader.Read();
            string str;
            switch (ch)
            {
                // A newline only marks a non-empty statement as finished. Its node is created when
                // the next kept character arrives, so a following '{' can still turn that line
                // into a block header.
                case '\n':
                    if (beginBlock) continue;
                    str = FormatString(sb);
                    if (string.IsNullOrEmpty(str)) continue;
                    endOfLine = true;
                    continue;
                // An opening brace after empty text is dropped; otherwise the buffered text
                // becomes the pending header, and newlines are ignored until content arrives.
                case '{':
                    str = FormatString(sb);
                    if (string.IsNullOrEmpty(str))continue;
                    beginBlock = true;
                    endOfLine = false;
                    continue;
                case '}':
                    str = FormatString(sb);
                    if (!string.IsNullOrEmpty(str))
                    {
                        var newChildNode = new GradleNode(str, parent: currentNode);
                        
                        currentNode.AppendChildNode(newChildNode);

                        sb = new StringBuilder();
                        endOfLine = false;
                    }

                    // A header still pending is an empty block: its own brace closes it, so the
                    // level stays.
                    if (beginBlock)
                    {
                        beginBlock = false;
                        continue;
                    }
                    
                    // A closing brace with no open block leaves the current node at the root.
                    currentNode = currentNode.GetParent() ?? rootNode;
                    continue;
                // Vertical tab and form feed break out of the switch and are kept as ordinary
                // text; Trim later strips them at the edges.
                case '\u000B': // VERTICAL TAB
                    break;
                case '\u000C': // NEW PAGE
                    break;
                case '\t':
                case '\r':
                    continue;
            }

            str = FormatString(sb);

            // The first kept character after a header opens the block: the header becomes a child,
            // and later nodes go under it.
            if (beginBlock)
            {
                var newChildNode = new GradleNode(str, parent: currentNode);
                
                currentNode.AppendChildNode(newChildNode);
                currentNode = newChildNode;
                sb = new StringBuilder();
                beginBlock = false;
            } else if (endOfLine)
            {
                var newChildNode = new GradleNode(str, parent: currentNode);
                currentNode.AppendChildNode(newChildNode);
                sb = new StringBuilder();
                endOfLine = false;
            }
            
            sb.Append(ch);
        }

        // Text still in the buffer when input ends is the last statement.
        var lastStatement = FormatString(sb);
        if (!string.IsNullOrEmpty(lastStatement))
        {
            currentNode.AppendChildNode(new GradleNode(lastStatement, parent: currentNode));
        }

        return rootNode;
    }

    private string CleanFileContent(string fileContent)
    {
        fileContent = _commentsPreProcessor.PreProcess(fileContent);
        fileContent = RemoveWhiteSpaces(fileContent);
        return RemoveEmptyLines(fileContent);
    }

    private string RemoveEmptyLines(string fileContent)
    {
        return Regex.Replace(fileContent, EmptyLineRegex, string.Empty, RegexOptions.IgnoreCase | RegexOptions.Multiline);
    }

    private string RemoveWhiteSpaces(string fileContent)
    {
        fileContent = Regex.Replace(fileContent, WhiteSpacesAtBeginOfLineRegex, string.Empty, RegexOptions.IgnoreCase | RegexOptions.Multiline);
        return Regex.Replace(fileContent, WhiteSpacesAtEndOfLineRegex, string.Empty, RegexOptions.IgnoreCase | RegexOptions.Multiline);
    }

    private string FormatString(StringBuilder sb) => sb.ToString().Trim();
}
