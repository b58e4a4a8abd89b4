using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;
namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.JavaScriptCommentsRemover
{
    /// <summary>
    /// This class provides an empty implementation of <see cref="IJavaScriptCommentsRemoverParserVisitor{Result}"/>,
    /// which can be extended to create a visitor which only needs to handle a subset
    /// of the available methods.
    /// </summary>
    /// <typeparam name="Result">The return type of the visit operation.</typeparam>
    /// <remarks>
    /// This class is auto-generated, changes to it will be lost.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
    [System.CLSCompliant(false)]
    public class JavaScriptCommentsRemoverParserBaseVisitor<Result> : AbstractParseTreeVisitor<Result>, IJavaScriptCommentsRemoverParserVisitor<Result>
    {
        /// <summary>
        /// Visit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.compilationUnit"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitCompilationUnit([NotNull] JavaScriptCommentsRemoverParser.CompilationUnitContext context)
        {
            return VisitChildren(context);
        }
        /// <summary>
        /// Visit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.templateStringLiteral"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitTemplateStringLiteral([NotNull] JavaScriptCommentsRemoverParser.TemplateStringLiteralContext context)
        {
            return VisitChildren(context);
        }
        /// <summary>
        /// Visit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.templateStringAtom"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitTemplateStringAtom([NotNull] JavaScriptCommentsRemoverParser.TemplateStringAtomContext context)
        {
            return VisitChildren(context);
        }
        /// <summary>
        /// Visit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.html"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitHtml([NotNull] JavaScriptCommentsRemoverParser.HtmlContext context)
        {
            return VisitChildren(context);
        }
        /// <summary>
        /// Visit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.htmlREST"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitHtmlREST([NotNull] JavaScriptCommentsRemoverParser.HtmlRESTContext context)
        {
            return VisitChildren(context);
        }
        /// <summary>
        /// Visit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.htmlBrackets"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitHtmlBrackets([NotNull] JavaScriptCommentsRemoverParser.HtmlBracketsContext context)
        {
            return VisitChildren(context);
        }
        /// <summary>
        /// Visit a parse tree produced by <see cref="JavaScriptCommentsRemoverParser.commentsInsideBrackets"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitCommentsInsideBrackets([NotNull] JavaScriptCommentsRemoverParser.CommentsInsideBracketsContext context)
        {
            return VisitChildren(context);
        }
    }
} // namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.JavaScriptCommentsRemover
