/*
 * Holds the Ruby cleaning steps called by the hash calculator. Whitespace and line breaks are
 * deleted by static compiled regexes, while comments go through the Ruby comments remover injected
 * by the container.
 */
using System.Text.RegularExpressions;

namespace Peldera.FileHashing.FileHashesCalculator.FileCleaners.RubyFileCleaner
{
    public class RubyFileContentCleaner : IScriptFileContentCleaner
    {
        private readonly Peldera.FileHashing.FileHashesCalculator.CommentsRemover.ICommentsRemover _rubyCommentsRemover;

        public RubyFileContentCleaner(Peldera.FileHashing.FileHashesCalculator.CommentsRemover.ICommentsRemover commentsRemover)
        {
            _rubyCommentsRemover = commentsRemover;
        }
        
        private static readonly Regex RegexWhitespaces = new Regex(@"\s+", RegexOptions.Compiled);
        private static readonly Regex RegexLineEndings = new Regex(@"\r\n|\r|\n", RegexOptions.Compiled);
       
        public string RemoveWhitespaces(string fileContent)
        {
            return RegexWhitespaces.Replace(fileContent, string.Empty);
        }
        
        public string RemoveLineEndings(string fileContent)
        {
            return RegexLineEndings.Replace(fileContent, string.Empty);
        }

        /// <summary>
        /// Any parse failure in the remover surfaces here as an exception, not as uncleaned text.
        /// </summary>
        public string RemoveComments(string fileContent)
        {
            return _rubyCommentsRemover.RemoveAllComments(fileContent);
        }
    }
}
