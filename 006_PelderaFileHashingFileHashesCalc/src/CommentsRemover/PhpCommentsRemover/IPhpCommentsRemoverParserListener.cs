using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PhpCommentsRemover
{
    /// <summary>
    /// This interface defines a complete listener for a parse tree produced by
    /// <see cref="PhpCommentsRemoverParser"/>.
    /// </summary>
    /// <remarks>
    /// This class is auto-generated, changes to it will be lost.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
    [System.CLSCompliant(false)]
    public interface IPhpCommentsRemoverParserListener : IParseTreeListener
    {
        /// <summary>
        /// Enter a parse tree produced by <see cref="PhpCommentsRemoverParser.compilationUnit"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterCompilationUnit([NotNull] PhpCommentsRemoverParser.CompilationUnitContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="PhpCommentsRemoverParser.compilationUnit"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitCompilationUnit([NotNull] PhpCommentsRemoverParser.CompilationUnitContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="PhpCommentsRemoverParser.templatePHP"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterTemplatePHP([NotNull] PhpCommentsRemoverParser.TemplatePHPContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="PhpCommentsRemoverParser.templatePHP"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitTemplatePHP([NotNull] PhpCommentsRemoverParser.TemplatePHPContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="PhpCommentsRemoverParser.templateStringInterpolation"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterTemplateStringInterpolation([NotNull] PhpCommentsRemoverParser.TemplateStringInterpolationContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="PhpCommentsRemoverParser.templateStringInterpolation"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitTemplateStringInterpolation([NotNull] PhpCommentsRemoverParser.TemplateStringInterpolationContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="PhpCommentsRemoverParser.templateCurlyDollar"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterTemplateCurlyDollar([NotNull] PhpCommentsRemoverParser.TemplateCurlyDollarContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="PhpCommentsRemoverParser.templateCurlyDollar"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitTemplateCurlyDollar([NotNull] PhpCommentsRemoverParser.TemplateCurlyDollarContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="PhpCommentsRemoverParser.templateHereDoc"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterTemplateHereDoc([NotNull] PhpCommentsRemoverParser.TemplateHereDocContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="PhpCommentsRemoverParser.templateHereDoc"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitTemplateHereDoc([NotNull] PhpCommentsRemoverParser.TemplateHereDocContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="PhpCommentsRemoverParser.hereDocsBody"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterHereDocsBody([NotNull] PhpCommentsRemoverParser.HereDocsBodyContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="PhpCommentsRemoverParser.hereDocsBody"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitHereDocsBody([NotNull] PhpCommentsRemoverParser.HereDocsBodyContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="PhpCommentsRemoverParser.templateNowDoc"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterTemplateNowDoc([NotNull] PhpCommentsRemoverParser.TemplateNowDocContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="PhpCommentsRemoverParser.templateNowDoc"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitTemplateNowDoc([NotNull] PhpCommentsRemoverParser.TemplateNowDocContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="PhpCommentsRemoverParser.nowdocsRest"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterNowdocsRest([NotNull] PhpCommentsRemoverParser.NowdocsRestContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="PhpCommentsRemoverParser.nowdocsRest"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitNowdocsRest([NotNull] PhpCommentsRemoverParser.NowdocsRestContext context);
    }
} // namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PhpCommentsRemover
