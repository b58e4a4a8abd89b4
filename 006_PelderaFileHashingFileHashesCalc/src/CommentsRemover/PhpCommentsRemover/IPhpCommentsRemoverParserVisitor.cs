using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PhpCommentsRemover
{
    /// <summary>
    /// This interface defines the complete generic visitor for a parse tree produced
    /// by <see cref="PhpCommentsRemoverParser"/>.
    /// </summary>
    /// <typeparam name="Result">The return type of the visit operation.</typeparam>
    /// <remarks>
    /// This class is auto-generated, changes to it will be lost.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
    [System.CLSCompliant(false)]
    public interface IPhpCommentsRemoverParserVisitor<Result> : IParseTreeVisitor<Result>
    {
        /// <summary>
        /// Visit a parse tree produced by <see cref="PhpCommentsRemoverParser.compilationUnit"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitCompilationUnit([NotNull] PhpCommentsRemoverParser.CompilationUnitContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="PhpCommentsRemoverParser.templatePHP"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitTemplatePHP([NotNull] PhpCommentsRemoverParser.TemplatePHPContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="PhpCommentsRemoverParser.templateStringInterpolation"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitTemplateStringInterpolation([NotNull] PhpCommentsRemoverParser.TemplateStringInterpolationContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="PhpCommentsRemoverParser.templateCurlyDollar"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitTemplateCurlyDollar([NotNull] PhpCommentsRemoverParser.TemplateCurlyDollarContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="PhpCommentsRemoverParser.templateHereDoc"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitTemplateHereDoc([NotNull] PhpCommentsRemoverParser.TemplateHereDocContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="PhpCommentsRemoverParser.hereDocsBody"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitHereDocsBody([NotNull] PhpCommentsRemoverParser.HereDocsBodyContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="PhpCommentsRemoverParser.templateNowDoc"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitTemplateNowDoc([NotNull] PhpCommentsRemoverParser.TemplateNowDocContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="PhpCommentsRemoverParser.nowdocsRest"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitNowdocsRest([NotNull] PhpCommentsRemoverParser.NowdocsRestContext context);
    }
} // namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PhpCommentsRemover
