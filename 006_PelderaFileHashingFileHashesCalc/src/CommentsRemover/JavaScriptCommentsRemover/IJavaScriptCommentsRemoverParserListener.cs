using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.JavaScriptCommentsRemover
{
    /// <summary>
    /// This interface defines a complete listener for a parse tree produced by
    /// <see cref="JavaScriptCommentsRemoverParser"/>.
    /// </summary>
    /// <remarks>
    /// This class is auto-generated, changes to it will be lost.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
    [System.CLSCompliant(false)]
    public interface IJavaScriptCommentsRemoverParserListener : IParseTreeListener
    {
        /// <summary>
        /// Enter a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.compilationUnit"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterCompilationUnit([NotNull] JavaScriptCommentsRemoverParser.CompilationUnitContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.compilationUnit"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitCompilationUnit([NotNull] JavaScriptCommentsRemoverParser.CompilationUnitContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.templateStringLiteral"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterTemplateStringLiteral([NotNull] JavaScriptCommentsRemoverParser.TemplateStringLiteralContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.templateStringLiteral"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitTemplateStringLiteral([NotNull] JavaScriptCommentsRemoverParser.TemplateStringLiteralContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.templateStringAtom"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterTemplateStringAtom([NotNull] JavaScriptCommentsRemoverParser.TemplateStringAtomContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.templateStringAtom"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitTemplateStringAtom([NotNull] JavaScriptCommentsRemoverParser.TemplateStringAtomContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.html"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterHtml([NotNull] JavaScriptCommentsRemoverParser.HtmlContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.html"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitHtml([NotNull] JavaScriptCommentsRemoverParser.HtmlContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.htmlREST"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterHtmlREST([NotNull] JavaScriptCommentsRemoverParser.HtmlRESTContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.htmlREST"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitHtmlREST([NotNull] JavaScriptCommentsRemoverParser.HtmlRESTContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.htmlBrackets"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterHtmlBrackets([NotNull] JavaScriptCommentsRemoverParser.HtmlBracketsContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.htmlBrackets"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitHtmlBrackets([NotNull] JavaScriptCommentsRemoverParser.HtmlBracketsContext context);
        /// <summary>
        /// Enter a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.commentsInsideBrackets"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void EnterCommentsInsideBrackets([NotNull] JavaScriptCommentsRemoverParser.CommentsInsideBracketsContext context);
        /// <summary>
        /// Exit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.commentsInsideBrackets"/>.
        /// <para>The default implementation does nothing.</para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        void ExitCommentsInsideBrackets([NotNull] JavaScriptCommentsRemoverParser.CommentsInsideBracketsContext context);
    }
} // namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.JavaScriptCommentsRemover
