using System.CodeDom.Compiler;
using Antlr4.Runtime.Misc;
using IErrorNode = Antlr4.Runtime.Tree.IErrorNode;
using ITerminalNode = Antlr4.Runtime.Tree.ITerminalNode;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PhpCommentsRemover
{
    /// <summary>
    /// This class provides an empty implementation of <see cref="IPhpCommentsRemoverParserListener"/>,
    /// which can be extended to create a listener which only needs to handle a subset
    /// of the available methods.
    /// </summary>
    [GeneratedCode("ANTLR", "4.6.6")]
    [System.CLSCompliant(false)]
    public class PhpCommentsRemoverParserBaseListener : IPhpCommentsRemoverParserListener
    {
        /// <summary>
        /// Enter a parse tree produced by <see cref="PhpCommentsRemoverParser.compilationUnit"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterCompilationUnit([NotNull] PhpCommentsRemoverParser.CompilationUnitContext context)
        {
        }
        /// <summary>
        /// Exit a parse tree produced by <see cref="PhpCommentsRemoverParser.compilationUnit"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitCompilationUnit([NotNull] PhpCommentsRemoverParser.CompilationUnitContext context)
        {
        }
        /// <summary>
        /// Enter a parse tree produced by the <c>TemplatePHP</c>
        /// labeled alternative in <see cref="PhpCommentsRemoverParser.htmlElement"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterTemplatePHP([NotNull] PhpCommentsRemoverParser.TemplatePHPContext context)
        {
        }
        /// <summary>
        /// Exit a parse tree produced by the <c>TemplatePHP</c>
        /// labeled alternative in <see cref="PhpCommentsRemoverParser.htmlElement"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitTemplatePHP([NotNull] PhpCommentsRemoverParser.TemplatePHPContext context)
        {
        }
        /// <summary>
        /// Enter a parse tree produced by the <c>TemplateStringInterpolation</c>
        /// labeled alternative in <see cref="PhpCommentsRemoverParser.htmlElement"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterTemplateStringInterpolation([NotNull] PhpCommentsRemoverParser.TemplateStringInterpolationContext context)
        {
        }
        /// <summary>
        /// Exit a parse tree produced by the <c>TemplateStringInterpolation</c>
        /// labeled alternative in <see cref="PhpCommentsRemoverParser.htmlElement"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitTemplateStringInterpolation([NotNull] PhpCommentsRemoverParser.TemplateStringInterpolationContext context)
        {
        }
        /// <summary>
        /// Enter a parse tree produced by the <c>TemplateCurlyDollar</c>
        /// labeled alternative in <see cref="PhpCommentsRemoverParser.htmlElement"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterTemplateCurlyDollar([NotNull] PhpCommentsRemoverParser.TemplateCurlyDollarContext context)
        {
        }
        /// <summary>
        /// Exit a parse tree produced by the <c>TemplateCurlyDollar</c>
        /// labeled alternative in <see cref="PhpCommentsRemoverParser.htmlElement"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitTemplateCurlyDollar([NotNull] PhpCommentsRemoverParser.TemplateCurlyDollarContext context)
        {
        }
        /// <summary>
        /// Enter a parse tree produced by the <c>TemplateHereDoc</c>
        /// labeled alternative in <see cref="PhpCommentsRemoverParser.htmlElement"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterTemplateHereDoc([NotNull] PhpCommentsRemoverParser.TemplateHereDocContext context)
        {
        }
        /// <summary>
        /// Exit a parse tree produced by the <c>TemplateHereDoc</c>
        /// labeled alternative in <see cref="PhpCommentsRemoverParser.htmlElement"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitTemplateHereDoc([NotNull] PhpCommentsRemoverParser.TemplateHereDocContext context)
        {
        }
        /// <summary>
        /// Enter a parse tree produced by <see cref="PhpCommentsRemoverParser.hereDocsBody"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterHereDocsBody([NotNull] PhpCommentsRemoverParser.HereDocsBodyContext context)
        {
        }
        /// <summary>
        /// Exit a parse tree produced by <see cref="PhpCommentsRemoverParser.hereDocsBody"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitHereDocsBody([NotNull] PhpCommentsRemoverParser.HereDocsBodyContext context)
        {
        }
        /// <summary>
        /// Enter a parse tree produced by the <c>TemplateNowDoc</c> labeled alternative.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterTemplateNowDoc([NotNull] PhpCommentsRemoverParser.TemplateNowDocContext context)
        {
        }
        /// <summary>
        /// Exit a parse tree produced by the <c>TemplateNowDoc</c> labeled alternative.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitTemplateNowDoc([NotNull] PhpCommentsRemoverParser.TemplateNowDocContext context)
        {
        }
        /// <summary>
        /// Enter a parse tree produced by <see cref="PhpCommentsRemoverParser.nowdocsRest"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void EnterNowdocsRest([NotNull] PhpCommentsRemoverParser.NowdocsRestContext context)
        {
        }
        /// <summary>
        /// Exit a parse tree produced by <see cref="PhpCommentsRemoverParser.nowdocsRest"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        public virtual void ExitNowdocsRest([NotNull] PhpCommentsRemoverParser.NowdocsRestContext context)
        {
        }

        /// <inheritdoc />
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void EnterEveryRule([NotNull] Antlr4.Runtime.ParserRuleContext context)
        {
        }
        /// <inheritdoc />
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void ExitEveryRule([NotNull] Antlr4.Runtime.ParserRuleContext context)
        {
        }
        /// <inheritdoc />
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void VisitTerminal([NotNull] ITerminalNode node)
        {
        }
        /// <inheritdoc />
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void VisitErrorNode([NotNull] IErrorNode node)
        {
        }
    }
}
