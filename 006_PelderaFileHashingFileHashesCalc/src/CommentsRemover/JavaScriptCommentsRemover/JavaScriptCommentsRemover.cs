/*
 * Strips comments from JavaScript source by lexing and parsing it with ANTLR, then returning the
 * string form of the parser's newContext once compilationUnit has run. Any exception is logged as
 * a warning and rethrown, so callers never receive partial output.
 */
using System;
using Antlr4.Runtime;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.JavaScriptCommentsRemover
{
    public sealed class JavaScriptCommentsRemover : ICommentsRemover
    {
        private readonly IExtendedLogger _logger;

        public JavaScriptCommentsRemover(IExtendedLogger logger) => _logger = logger;

        public string RemoveAllComments(string fileContent)
        {
            var result = "";
            try
            {
                var lexer = new JavaScriptCommentsRemoverLexer(new AntlrInputStream(fileContent));
                // BailErrorStrategy makes the first syntax error throw instead of recovering, so
                // malformed input ends in the catch below.
                var parser = new JavaScriptCommentsRemoverParser(new CommonTokenStream(lexer))
                {
                    ErrorHandler = new BailErrorStrategy()
                };
                parser.compilationUnit();
                // newContext is read only after compilationUnit, so this must stay after the parse
                // call.
                var output = parser.newContext;
                result = output.ToString();
            }
            catch (Exception ex)
            {
                _logger.Warning("Failed to remove comments from JavaScript file ", ex);
                throw;
            }

            return result;
        }
    }
}
