using System.CodeDom.Compiler;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PhpCommentsRemover
{
    /// <summary>
    /// This class provides an empty implementation of <see cref="IPhpCommentsRemoverParserVisitor{Result}"/>,
    /// which can be extended to create a visitor which only needs to handle a subset
    /// of the available methods.
    /// </summary>
    /// <typeparam name="Result">The return type of the visit operation.</typeparam>
    [GeneratedCode("ANTLR", "4.6.6")]
    [System.CLSCompliant(false)]
    public class PhpCommentsRemoverParserBaseVisitor<Result> : AbstractParseTreeVisitor<Result>, IPhpCommentsRemoverParserVisitor<Result>
    {
        /// <summary>
        /// Visit a parse tree produced by <see cref="PhpCommentsRemoverParser.compilationUnit"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitCompilationUnit([NotNull] PhpCommentsRemoverParser.CompilationUnitContext context)
        {
            return VisitChildren(context);
        }
        /// <summary>
        /// Visit a parse tree produced by the <c>TemplatePHP</c>
        /// labeled alternative in <see cref="PhpCommentsRemoverParser.htmlElement"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitTemplatePHP([NotNull] PhpCommentsRemoverParser.TemplatePHPContext context)
        {
            return VisitChildren(context);
        }
        /// <summary>
        /// Visit a parse tree produced by the <c>TemplateStringInterpolation</c>
        /// labeled alternative in <see cref="PhpCommentsRemoverParser.htmlElement"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitTemplateStringInterpolation([NotNull] PhpCommentsRemoverParser.TemplateStringInterpolationContext context)
        {
            return VisitChildren(context);
        }
        /// <summary>
        /// Visit a parse tree produced by the <c>TemplateCurlyDollar</c>
        /// labeled alternative in <see cref="PhpCommentsRemoverParser.htmlElement"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitTemplateCurlyDollar([NotNull] PhpCommentsRemoverParser.TemplateCurlyDollarContext context)
        {
            return VisitChildren(context);
        }
        /// <summary>
        /// Visit a parse tree produced by the <c>TemplateHereDoc</c>
        /// labeled alternative in <see cref="PhpCommentsRemoverParser.htmlElement"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitTemplateHereDoc([NotNull] PhpCommentsRemoverParser.TemplateHereDocContext context)
        {
            return VisitChildren(context);
        }
        /// <summary>
        /// Visit a parse tree produced by <see cref="PhpCommentsRemoverParser.hereDocsBody"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitHereDocsBody([NotNull] PhpCommentsRemoverParser.HereDocsBodyContext context)
        {
            return VisitChildren(context);
        }
        /// <summary>
        /// Visit a parse tree produced by the <c>TemplateNowDoc</c> labeled alternative.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitTemplateNowDoc([NotNull] PhpCommentsRemoverParser.TemplateNowDocContext context)
        {
            return VisitChildren(context);
        }
        /// <summary>
        /// Visit a parse tree produced by <see cref="PhpCommentsRemoverParser.nowdocsRest"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitNowdocsRest([NotNull] PhpCommentsRemoverParser.NowdocsRestContext context)
        {
            return VisitChildren(context);
        }
    }
}
