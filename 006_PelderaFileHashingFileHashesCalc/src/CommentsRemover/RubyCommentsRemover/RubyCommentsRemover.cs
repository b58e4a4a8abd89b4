/*
 * Strips comments from Ruby source by running it through a generated ANTLR lexer and parser, then
 * returns the text the parser has built in newContext. The bail strategy aborts the parse on the
 * first syntax error. That failure is logged as a warning and passed on to the caller.
 */
using System;
using Antlr4.Runtime;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.RubyCommentsRemover
{
    public sealed class RubyCommentsRemover : ICommentsRemover
    {
        private readonly IExtendedLogger _logger;

        public RubyCommentsRemover(
            IExtendedLogger logger)
        {
            _logger = logger;
        }

        public string RemoveAllComments(string fileContent)
        {
            string content;
            
            try
            {
                var errorStrategy = new BailErrorStrategy();
                var lexer = new RubyCommentsRemoverLexer(new AntlrInputStream(fileContent));
                var parser = new RubyCommentsRemoverParser(new CommonTokenStream(lexer)){ErrorHandler = errorStrategy};
                parser.compilationUnit();
                content = parser.newContext.ToString();
            }
            catch(Exception ex)
            {
                _logger.Warning("Failed to remove comments from Ruby file ", ex, null);
                // A bare throw keeps the original stack trace, and the caller gets the exception
                // instead of partly cleaned text.
                throw;
            }
            
            return content;
        }
    }
}
