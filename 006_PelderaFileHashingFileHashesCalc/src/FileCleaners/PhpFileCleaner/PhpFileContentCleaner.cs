/*
 * Gives the hash calculator PHP cleaning steps: regex deletion of whitespace and of line breaks,
 * plus comment removal handed to the remover injected by the container. Both regexes are compiled
 * once as statics.
 */
using System.Text.RegularExpressions;

namespace Peldera.FileHashing.FileHashesCalculator.FileCleaners.PhpFileCleaner
{
    public class PhpFileContentCleaner : IScriptFileContentCleaner
    {
        private readonly Peldera.FileHashing.FileHashesCalculator.CommentsRemover.ICommentsRemover _phpCommentsRemover;

        public PhpFileContentCleaner(Peldera.FileHashing.FileHashesCalculator.CommentsRemover.ICommentsRemover commentsRemover)
        {
            _phpCommentsRemover = commentsRemover;
        }
      
        /// <summary>
        /// \s also matches \r and \n, so this pass alone removes line breaks too. "a \r\n b"
        /// becomes "ab".
        /// </summary>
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

        public string RemoveComments(string fileContent)
        {
            return _phpCommentsRemover.RemoveAllComments(fileContent);
        }        
    }
} 
