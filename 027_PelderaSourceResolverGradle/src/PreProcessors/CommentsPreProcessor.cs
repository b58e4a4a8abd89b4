/*
 * Removes Gradle comments from build script text in two regex passes: block comments first, then
 * single-line comments.
 */
using System.Text.RegularExpressions;

namespace Peldera.SourceResolver.Gradle.PreProcessors;

/// <summary>
/// PreProcessor responsible for removing Gradle's comments ['/*' and '//']
/// </summary>
public sealed class CommentsPreProcessor : IPreProcessor
{
    private const string CommentBlockRegex = @"(?<=\s|^)\/\*[\s\S]*?\*\/\s";
    private const string SingleLineCommentRegex = @"(?<=\s|^)\/\/.*";
    
    public string PreProcess(string fileContent)
    {
        fileContent = Regex.Replace(
            fileContent,
            CommentBlockRegex,
            string.Empty,
            RegexOptions.IgnoreCase | RegexOptions.Multiline);
        
        return Regex.Replace(
            fileContent,
            SingleLineCommentRegex,
            string.Empty,
            RegexOptions.IgnoreCase | RegexOptions.Multiline);
    }
}
