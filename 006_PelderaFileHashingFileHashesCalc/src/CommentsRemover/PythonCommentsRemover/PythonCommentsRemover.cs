/*
 * Strips comments from Python source by passing it through a generated lexer and parser, then
 * returning the string form of the parser's newContext. Any failure is logged as a warning and
 * rethrown, so callers never receive partially processed text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Antlr4.Runtime;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PythonCommentsRemover {
    public sealed class PythonCommentsRemover : ICommentsRemover {
        readonly IExtendedLogger _logger;

        public PythonCommentsRemover(IExtendedLogger logger) {
            _logger = logger;
        }

        [ExcludeFromCodeCoverage]
        public string RemoveAllComments(string fileContent) {
            try {
                // The bail strategy throws on the first syntax error instead of recovering, so
                // malformed input ends in the catch block.
                BailErrorStrategy strategy = new BailErrorStrategy();
                ITokenSource lexer = new PythonCommentsRemoverLexer(new AntlrInputStream(fileContent));
                ITokenStream tokens = new CommonTokenStream(lexer);
                PythonCommentsRemoverParser parser = new PythonCommentsRemoverParser(tokens){ErrorHandler = strategy};
                parser.compilationUnit();
                return parser.newContext.ToString();
            }
            catch (Exception ex) {
                _logger.Warning("Failed to remove comments from Python file ", ex);
                // A bare throw keeps the original exception and its stack trace.
                throw;
            }
        }
    }
}
