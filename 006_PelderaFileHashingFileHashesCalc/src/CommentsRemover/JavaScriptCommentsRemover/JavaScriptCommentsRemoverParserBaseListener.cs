using Antlr4.Runtime.Misc;
namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.JavaScriptCommentsRemover
{
    /// <summary>
    /// This class provides an empty implementation of <see cref="IJavaScriptCommentsRemoverParserListener"/>,
    /// which can be extended to create a listener which only needs to handle a subset
    /// of the available methods.
    /// </summary>
    /// <remarks>
    /// This class is auto-generated, changes to it will be lost.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
    [System.CLSCompliant(false)]
    public class JavaScriptCommentsRemoverParserBaseListener :
        IJavaScriptCommentsRemoverParserListener
    {
        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void EnterCompilationUnit([NotNull] JavaScriptCommentsRemoverParser.CompilationUnitContext context)
        {
        }

        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void ExitCompilationUnit([NotNull] JavaScriptCommentsRemoverParser.CompilationUnitContext context)
        {
        }

        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void EnterTemplateStringLiteral([NotNull] JavaScriptCommentsRemoverParser.TemplateStringLiteralContext context)
        {
        }

        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void ExitTemplateStringLiteral([NotNull] JavaScriptCommentsRemoverParser.TemplateStringLiteralContext context)
        {
        }

        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void EnterTemplateStringAtom([NotNull] JavaScriptCommentsRemoverParser.TemplateStringAtomContext context)
        {
        }

        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void ExitTemplateStringAtom([NotNull] JavaScriptCommentsRemoverParser.TemplateStringAtomContext context)
        {
        }

        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void EnterHtml([NotNull] JavaScriptCommentsRemoverParser.HtmlContext context)
        {
        }

        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void ExitHtml([NotNull] JavaScriptCommentsRemoverParser.HtmlContext context)
        {
        }

        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void EnterHtmlREST([NotNull] JavaScriptCommentsRemoverParser.HtmlRESTContext context)
        {
        }

        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void ExitHtmlREST([NotNull] JavaScriptCommentsRemoverParser.HtmlRESTContext context)
        {
        }

        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void EnterHtmlBrackets([NotNull] JavaScriptCommentsRemoverParser.HtmlBracketsContext context)
        {
        }

        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void ExitHtmlBrackets([NotNull] JavaScriptCommentsRemoverParser.HtmlBracketsContext context)
        {
        }

        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void EnterCommentsInsideBrackets([NotNull] JavaScriptCommentsRemoverParser.CommentsInsideBracketsContext context)
        {
        }

        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void ExitCommentsInsideBrackets([NotNull] JavaScriptCommentsRemoverParser.CommentsInsideBracketsContext context)
        {
        }

        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void EnterEveryRule([NotNull] Antlr4.Runtime.ParserRuleContext context)
        {
        }

        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void ExitEveryRule([NotNull] Antlr4.Runtime.ParserRuleContext context)
        {
        }

        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void VisitTerminal([NotNull] Antlr4.Runtime.Tree.ITerminalNode node)
        {
        }

        /// <inheritdoc/>
        /// <remarks>The default implementation does nothing.</remarks>
        public virtual void VisitErrorNode([NotNull] Antlr4.Runtime.Tree.IErrorNode node)
        {
        }
    }
} // namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.JavaScriptCommentsRemover
