using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.RubyCommentsRemover
{
    /// <summary>
    /// This interface defines a complete listener for a parse tree produced by
    /// <see cref="RubyCommentsRemoverParser"/>.
    /// </summary>
    /// <remarks>
    /// This class is auto-generated, changes to it will be lost.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
    [System.CLSCompliant(false)]
    public interface IRubyCommentsRemoverParserListener : IParseTreeListener
    {
        /// <summary>
        /// Enter a parse tree produced by <see cref="RubyCommentsRemoverParser.compilationUnit"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterCompilationUnit([NotNull] RubyCommentsRemoverParser.CompilationUnitContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="RubyCommentsRemoverParser.compilationUnit"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitCompilationUnit([NotNull] RubyCommentsRemoverParser.CompilationUnitContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="RubyCommentsRemoverParser.doubleQuotesInterpolation"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterDoubleQuotesInterpolation([NotNull] RubyCommentsRemoverParser.DoubleQuotesInterpolationContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="RubyCommentsRemoverParser.doubleQuotesInterpolation"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitDoubleQuotesInterpolation([NotNull] RubyCommentsRemoverParser.DoubleQuotesInterpolationContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="RubyCommentsRemoverParser.doubleQuotesInterpolationAtom"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterDoubleQuotesInterpolationAtom([NotNull] RubyCommentsRemoverParser.DoubleQuotesInterpolationAtomContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="RubyCommentsRemoverParser.doubleQuotesInterpolationAtom"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitDoubleQuotesInterpolationAtom([NotNull] RubyCommentsRemoverParser.DoubleQuotesInterpolationAtomContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="RubyCommentsRemoverParser.percentLiteralsInterpolation"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterPercentLiteralsInterpolation([NotNull] RubyCommentsRemoverParser.PercentLiteralsInterpolationContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="RubyCommentsRemoverParser.percentLiteralsInterpolation"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitPercentLiteralsInterpolation([NotNull] RubyCommentsRemoverParser.PercentLiteralsInterpolationContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="RubyCommentsRemoverParser.percentLiteralsInterpolationAtom"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterPercentLiteralsInterpolationAtom([NotNull] RubyCommentsRemoverParser.PercentLiteralsInterpolationAtomContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="RubyCommentsRemoverParser.percentLiteralsInterpolationAtom"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitPercentLiteralsInterpolationAtom([NotNull] RubyCommentsRemoverParser.PercentLiteralsInterpolationAtomContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsInterpolaton"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterHeredocsInterpolaton([NotNull] RubyCommentsRemoverParser.HeredocsInterpolatonContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsInterpolaton"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitHeredocsInterpolaton([NotNull] RubyCommentsRemoverParser.HeredocsInterpolatonContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsInterpolableAtom"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterHeredocsInterpolableAtom([NotNull] RubyCommentsRemoverParser.HeredocsInterpolableAtomContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsInterpolableAtom"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitHeredocsInterpolableAtom([NotNull] RubyCommentsRemoverParser.HeredocsInterpolableAtomContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsNonInterpolable"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterHeredocsNonInterpolable([NotNull] RubyCommentsRemoverParser.HeredocsNonInterpolableContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsNonInterpolable"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitHeredocsNonInterpolable([NotNull] RubyCommentsRemoverParser.HeredocsNonInterpolableContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsNonInterpolableAtom"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterHeredocsNonInterpolableAtom([NotNull] RubyCommentsRemoverParser.HeredocsNonInterpolableAtomContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsNonInterpolableAtom"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitHeredocsNonInterpolableAtom([NotNull] RubyCommentsRemoverParser.HeredocsNonInterpolableAtomContext context);
    }
} // namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.RubyCommentsRemover
