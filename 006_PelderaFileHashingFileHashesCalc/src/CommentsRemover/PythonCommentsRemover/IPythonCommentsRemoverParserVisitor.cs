using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PythonCommentsRemover
{
    /// <summary>
    /// This interface defines the complete generic visitor for a parse tree produced
    /// by <see cref="PythonCommentsRemoverParser"/>.
    /// </summary>
    /// <typeparam name="Result">The return type of the visit operation.</typeparam>
    /// <remarks>
    /// This class is auto-generated, changes to it will be lost.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
    [System.CLSCompliant(false)]
    public interface IPythonCommentsRemoverParserVisitor<Result> : IParseTreeVisitor<Result>
    {
        /// <summary>
        /// Visit a parse tree produced by <see cref="PythonCommentsRemoverParser.compilationUnit"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitCompilationUnit([NotNull] PythonCommentsRemoverParser.CompilationUnitContext context);
    }
} // namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PythonCommentsRemover
