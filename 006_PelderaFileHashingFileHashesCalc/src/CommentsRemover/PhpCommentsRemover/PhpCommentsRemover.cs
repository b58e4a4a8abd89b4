/*
 * Strips comments from PHP text by running a generated lexer and parser over it, then returning
 * what the parser holds in newContext; failures are logged and rethrown.
 */
using System;
using System.Linq;
using Antlr4.Runtime;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PhpCommentsRemover
{
    public sealed class PhpCommentsRemover : ICommentsRemover
    {
        private readonly IExtendedLogger _logger;
        
        public PhpCommentsRemover(IExtendedLogger logger)
        {
            _logger = logger;
        }
        
        public string RemoveAllComments(string fileContent)
        {
            try
            {
                var lexer = new PhpCommentsRemoverLexer(new AntlrInputStream(fileContent));
                // BailErrorStrategy makes the first syntax error throw instead of being recovered
                // from, so malformed input reaches the catch block.
                var parser = new PhpCommentsRemoverParser(new CommonTokenStream(lexer))
                {
                    ErrorHandler = new BailErrorStrategy()
                };
                // The result is unused; this call must run before newContext is read.
                parser.compilationUnit();
                
                return parser.newContext.ToString();
            }
            catch (Exception exception)
            {
                _logger.Warning($"Failed to remove comments from Php file ", exception);
                // A bare throw keeps the original stack trace for callers.
                throw;
            }
        }
    }
}
