using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.RubyCommentsRemover
{
    /// <summary>
    /// This interface defines the complete generic visitor for a parse tree produced
    /// by <see cref="RubyCommentsRemoverParser"/>.
    /// </summary>
    /// <typeparam name="Result">The return type of the visit operation.</typeparam>
    /// <remarks>
    /// This class is auto-generated, changes to it will be lost.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
    [System.CLSCompliant(false)]
    public interface IRubyCommentsRemoverParserVisitor<Result> : IParseTreeVisitor<Result>
    {
        /// <summary>
        /// Visit a parse tree produced by <see cref="RubyCommentsRemoverParser.compilationUnit"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitCompilationUnit([NotNull] RubyCommentsRemoverParser.CompilationUnitContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="RubyCommentsRemoverParser.doubleQuotesInterpolation"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitDoubleQuotesInterpolation([NotNull] RubyCommentsRemoverParser.DoubleQuotesInterpolationContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="RubyCommentsRemoverParser.doubleQuotesInterpolationAtom"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitDoubleQuotesInterpolationAtom([NotNull] RubyCommentsRemoverParser.DoubleQuotesInterpolationAtomContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="RubyCommentsRemoverParser.percentLiteralsInterpolation"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitPercentLiteralsInterpolation([NotNull] RubyCommentsRemoverParser.PercentLiteralsInterpolationContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="RubyCommentsRemoverParser.percentLiteralsInterpolationAtom"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitPercentLiteralsInterpolationAtom([NotNull] RubyCommentsRemoverParser.PercentLiteralsInterpolationAtomContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsInterpolaton"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitHeredocsInterpolaton([NotNull] RubyCommentsRemoverParser.HeredocsInterpolatonContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsInterpolableAtom"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitHeredocsInterpolableAtom([NotNull] RubyCommentsRemoverParser.HeredocsInterpolableAtomContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsNonInterpolable"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitHeredocsNonInterpolable([NotNull] RubyCommentsRemoverParser.HeredocsNonInterpolableContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsNonInterpolableAtom"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitHeredocsNonInterpolableAtom([NotNull] RubyCommentsRemoverParser.HeredocsNonInterpolableAtomContext context);
    }
} // namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.RubyCommentsRemover
