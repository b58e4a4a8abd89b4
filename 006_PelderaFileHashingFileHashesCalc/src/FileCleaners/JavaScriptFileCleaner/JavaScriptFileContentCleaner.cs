/*
 * Provides the JavaScript text steps used before hashing: deleting all whitespace, deleting line
 * breaks, and deleting comments through the injected remover. The regexes are static and compiled,
 * so they are built once and shared by every instance.
 */
using System.Text.RegularExpressions;

namespace Peldera.FileHashing.FileHashesCalculator.FileCleaners.JavaScriptFileCleaner
{
    public sealed class JavaScriptFileContentCleaner : IScriptFileContentCleaner
    {
        private readonly Peldera.FileHashing.FileHashesCalculator.CommentsRemover.ICommentsRemover _javaScriptCommentsRemover;
        public JavaScriptFileContentCleaner(Peldera.FileHashing.FileHashesCalculator.CommentsRemover.ICommentsRemover commentsRemover)
        {
            _javaScriptCommentsRemover = commentsRemover;
        }    
        private static readonly Regex RegexWhitespaces = new Regex(@"\s+", RegexOptions.Compiled);
        /// <summary>
        /// The alternation tries \r\n first, so a Windows line break is removed in one match;
        /// "a\r\nb" becomes "ab".
        /// </summary>
        private static readonly Regex RegexLineEndings = new Regex(@"\r\n|\r|\n", RegexOptions.Compiled);     
        public string RemoveWhitespaces(string fileContent)
        {
            return RegexWhitespaces.Replace(fileContent, string.Empty);
        }     
        public string RemoveLineEndings(string fileContent)
        {
            return RegexLineEndings.Replace(fileContent, string.Empty);
        }    
        public string RemoveComments(string fileContent)
        {
            return _javaScriptCommentsRemover.RemoveAllComments(fileContent);
        }       
    }
} 
