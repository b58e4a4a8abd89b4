using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PythonCommentsRemover
{
    /// <summary>
    /// This interface defines a complete listener for a parse tree produced by
    /// <see cref="PythonCommentsRemoverParser"/>.
    /// </summary>
    /// <remarks>
    /// This class is auto-generated, changes to it will be lost.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
    [System.CLSCompliant(false)]
    public interface IPythonCommentsRemoverParserListener : IParseTreeListener
    {
        /// <summary>
        /// Enter a parse tree produced by <see cref="PythonCommentsRemoverParser.compilationUnit"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterCompilationUnit([NotNull] PythonCommentsRemoverParser.CompilationUnitContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="PythonCommentsRemoverParser.compilationUnit"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitCompilationUnit([NotNull] PythonCommentsRemoverParser.CompilationUnitContext context);
    }
} // namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PythonCommentsRemover
