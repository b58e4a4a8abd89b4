using System;
using System.CodeDom.Compiler;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;
using DFA = Antlr4.Runtime.Dfa.DFA;
using IToken = Antlr4.Runtime.IToken;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.RubyCommentsRemover {

/// <summary>
/// This class provides an empty implementation of <see cref="IRubyCommentsRemoverParserVisitor{Result}"/>,
/// which can be extended to create a visitor which only needs to handle a subset
/// of the available methods.
/// </summary>
/// <typeparam name="Result">The return type of the visit operation.</typeparam>
[GeneratedCode("ANTLR", "4.6.6")]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "CA1715:IdentifiersShouldHaveCorrectPrefix")]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
[CLSCompliant(false)]
public class RubyCommentsRemoverParserBaseVisitor<Result> : AbstractParseTreeVisitor<Result>, IRubyCommentsRemoverParserVisitor<Result> {
	/// <summary>
	/// Visit a parse tree produced by <see cref="RubyCommentsRemoverParser.compilationUnit"/>.
	/// <para>
	/// The default implementation returns the result of calling
	/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
	/// </para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	public virtual Result VisitCompilationUnit([NotNull] RubyCommentsRemoverParser.CompilationUnitContext context) {
		return VisitChildren(context);
	}
	/// <summary>
	/// Visit a parse tree produced by <see cref="RubyCommentsRemoverParser.doubleQuotesInterpolation"/>.
	/// <para>
	/// The default implementation returns the result of calling
	/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
	/// </para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	public virtual Result VisitDoubleQuotesInterpolation([NotNull] RubyCommentsRemoverParser.DoubleQuotesInterpolationContext context) {
		return VisitChildren(context);
	}
	/// <summary>
	/// Visit a parse tree produced by <see cref="RubyCommentsRemoverParser.doubleQuotesInterpolationAtom"/>.
	/// <para>
	/// The default implementation returns the result of calling
	/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
	/// </para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	public virtual Result VisitDoubleQuotesInterpolationAtom([NotNull] RubyCommentsRemoverParser.DoubleQuotesInterpolationAtomContext context) {
		return VisitChildren(context);
	}
	/// <summary>
	/// Visit a parse tree produced by <see cref="RubyCommentsRemoverParser.percentLiteralsInterpolation"/>.
	/// <para>
	/// The default implementation returns the result of calling
	/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
	/// </para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	public virtual Result VisitPercentLiteralsInterpolation([NotNull] RubyCommentsRemoverParser.PercentLiteralsInterpolationContext context) {
		return VisitChildren(context);
	}
	/// <summary>
	/// Visit a parse tree produced by <see cref="RubyCommentsRemoverParser.percentLiteralsInterpolationAtom"/>.
	/// <para>
	/// The default implementation returns the result of calling
	/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
	/// </para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	public virtual Result VisitPercentLiteralsInterpolationAtom([NotNull] RubyCommentsRemoverParser.PercentLiteralsInterpolationAtomContext context) {
		return VisitChildren(context);
	}
	/// <summary>
	/// Visit a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsInterpolaton"/>.
	/// <para>
	/// The default implementation returns the result of calling
	/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
	/// </para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	public virtual Result VisitHeredocsInterpolaton([NotNull] RubyCommentsRemoverParser.HeredocsInterpolatonContext context) {
		return VisitChildren(context);
	}
	/// <summary>
	/// Visit a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsInterpolableAtom"/>.
	/// <para>
	/// The default implementation returns the result of calling
	/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
	/// </para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	public virtual Result VisitHeredocsInterpolableAtom([NotNull] RubyCommentsRemoverParser.HeredocsInterpolableAtomContext context) {
		return VisitChildren(context);
	}
	/// <summary>
	/// Visit a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsNonInterpolable"/>.
	/// <para>
	/// The default implementation returns the result of calling
	/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
	/// </para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	public virtual Result VisitHeredocsNonInterpolable([NotNull] RubyCommentsRemoverParser.HeredocsNonInterpolableContext context) {
		return VisitChildren(context);
	}
	/// <summary>
	/// Visit a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsNonInterpolableAtom"/>.
	/// <para>
	/// The default implementation returns the result of calling
	/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
	/// </para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	public virtual Result VisitHeredocsNonInterpolableAtom([NotNull] RubyCommentsRemoverParser.HeredocsNonInterpolableAtomContext context) {
		return VisitChildren(context);
	}
}
} // namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.RubyCommentsRemover
