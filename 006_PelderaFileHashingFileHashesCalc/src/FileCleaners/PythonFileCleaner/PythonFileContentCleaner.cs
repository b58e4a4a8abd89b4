/*
 * Supplies Python cleaning steps for hashing: whitespace and line-break deletion by shared
 * compiled regexes, and comment removal delegated to the remover bound in the constructor.
 */
using System.Text.RegularExpressions;

namespace Peldera.FileHashing.FileHashesCalculator.FileCleaners.PythonFileCleaner
{
    public class PythonFileContentCleaner : IScriptFileContentCleaner
    {
        private readonly Peldera.FileHashing.FileHashesCalculator.CommentsRemover.ICommentsRemover _pythonCommentsRemover;

        public PythonFileContentCleaner(Peldera.FileHashing.FileHashesCalculator.CommentsRemover.ICommentsRemover commentsRemover)
        {
            _pythonCommentsRemover = commentsRemover;
        }
        
        private static readonly Regex RegexWhitespaces = new Regex(@"\s+", RegexOptions.Compiled);
        /// <summary>
        /// \r\n is listed before \r and \n so a CRLF pair counts as one match, not two.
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
            return _pythonCommentsRemover.RemoveAllComments(fileContent);
        }
    }
}
