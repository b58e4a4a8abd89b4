using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.JavaScriptCommentsRemover
{
    /// <summary>
    /// This interface defines the complete generic visitor for a parse tree produced
    /// by <see cref="JavaScriptCommentsRemoverParser"/>.
    /// </summary>
    /// <typeparam name="Result">The return type of the visit operation.</typeparam>
    /// <remarks>
    /// This class is auto-generated, changes to it will be lost.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
    [System.CLSCompliant(false)]
    public interface IJavaScriptCommentsRemoverParserVisitor<Result> : IParseTreeVisitor<Result>
    {
        /// <summary>
        /// Visit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.compilationUnit"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitCompilationUnit([NotNull] JavaScriptCommentsRemoverParser.CompilationUnitContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.templateStringLiteral"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitTemplateStringLiteral([NotNull] JavaScriptCommentsRemoverParser.TemplateStringLiteralContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.templateStringAtom"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitTemplateStringAtom([NotNull] JavaScriptCommentsRemoverParser.TemplateStringAtomContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.html"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitHtml([NotNull] JavaScriptCommentsRemoverParser.HtmlContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.htmlREST"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitHtmlREST([NotNull] JavaScriptCommentsRemoverParser.HtmlRESTContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.htmlBrackets"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitHtmlBrackets([NotNull] JavaScriptCommentsRemoverParser.HtmlBracketsContext context);
        /// <summary>
        /// Visit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.commentsInsideBrackets"/>.
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        Result VisitCommentsInsideBrackets([NotNull] JavaScriptCommentsRemoverParser.CommentsInsideBracketsContext context);
    }
} // namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.JavaScriptCommentsRemover
