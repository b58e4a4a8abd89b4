using System;
using System.CodeDom.Compiler;
using Antlr4.Runtime;
using Antlr4.Runtime.Misc;
using DFA = Antlr4.Runtime.Dfa.DFA;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.RubyCommentsRemover {

using IToken = Antlr4.Runtime.IToken;


using IRuleNode = Antlr4.Runtime.Tree.IRuleNode;
using ITerminalNode = Antlr4.Runtime.Tree.ITerminalNode;
using IErrorNode = Antlr4.Runtime.Tree.IErrorNode;

/// <summary>
/// This class provides an empty implementation of <see cref="IRubyCommentsRemoverParserListener"/>,
/// which can be extended to create a listener which only needs to handle a subset
/// of the available methods.
/// </summary>
/// <remarks>
/// This class provides an empty implementation of <see cref="IRubyCommentsRemoverParserListener"/>
/// which can be extended to create a listener which only needs to handle a subset
/// of the available methods.
/// </remarks>
/// <seealso cref="IRubyCommentsRemoverParserListener"/>
[GeneratedCode("ANTLR", "4.6.6")]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "CA1715:IdentifiersShouldHaveCorrectPrefix")]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1032:ImplementStandardExceptionConstructors")]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
[CLSCompliant(false)]
public class RubyCommentsRemoverParserBaseListener : IRubyCommentsRemoverParserListener {
	/// <summary>
	/// Enter a parse tree produced by <see cref="RubyCommentsRemoverParser.compilationUnit"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void EnterCompilationUnit([NotNull] RubyCommentsRemoverParser.CompilationUnitContext context) { }
	/// <summary>
	/// Exit a parse tree produced by <see cref="RubyCommentsRemoverParser.compilationUnit"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void ExitCompilationUnit([NotNull] RubyCommentsRemoverParser.CompilationUnitContext context) { }
	/// <summary>
	/// Enter a parse tree produced by <see cref="RubyCommentsRemoverParser.doubleQuotesInterpolation"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void EnterDoubleQuotesInterpolation([NotNull] RubyCommentsRemoverParser.DoubleQuotesInterpolationContext context) { }
	/// <summary>
	/// Exit a parse tree produced by <see cref="RubyCommentsRemoverParser.doubleQuotesInterpolation"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void ExitDoubleQuotesInterpolation([NotNull] RubyCommentsRemoverParser.DoubleQuotesInterpolationContext context) { }
	/// <summary>
	/// Enter a parse tree produced by <see cref="RubyCommentsRemoverParser.doubleQuotesInterpolationAtom"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void EnterDoubleQuotesInterpolationAtom([NotNull] RubyCommentsRemoverParser.DoubleQuotesInterpolationAtomContext context) { }
	/// <summary>
	/// Exit a parse tree produced by <see cref="RubyCommentsRemoverParser.doubleQuotesInterpolationAtom"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void ExitDoubleQuotesInterpolationAtom([NotNull] RubyCommentsRemoverParser.DoubleQuotesInterpolationAtomContext context) { }
	/// <summary>
	/// Enter a parse tree produced by <see cref="RubyCommentsRemoverParser.percentLiteralsInterpolation"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void EnterPercentLiteralsInterpolation([NotNull] RubyCommentsRemoverParser.PercentLiteralsInterpolationContext context) { }
	/// <summary>
	/// Exit a parse tree produced by <see cref="RubyCommentsRemoverParser.percentLiteralsInterpolation"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void ExitPercentLiteralsInterpolation([NotNull] RubyCommentsRemoverParser.PercentLiteralsInterpolationContext context) { }
	/// <summary>
	/// Enter a parse tree produced by <see cref="RubyCommentsRemoverParser.percentLiteralsInterpolationAtom"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void EnterPercentLiteralsInterpolationAtom([NotNull] RubyCommentsRemoverParser.PercentLiteralsInterpolationAtomContext context) { }
	/// <summary>
	/// Exit a parse tree produced by <see cref="RubyCommentsRemoverParser.percentLiteralsInterpolationAtom"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void ExitPercentLiteralsInterpolationAtom([NotNull] RubyCommentsRemoverParser.PercentLiteralsInterpolationAtomContext context) { }
	/// <summary>
	/// Enter a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsInterpolaton"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void EnterHeredocsInterpolaton([NotNull] RubyCommentsRemoverParser.HeredocsInterpolatonContext context) { }
	/// <summary>
	/// Exit a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsInterpolaton"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void ExitHeredocsInterpolaton([NotNull] RubyCommentsRemoverParser.HeredocsInterpolatonContext context) { }
	/// <summary>
	/// Enter a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsInterpolableAtom"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void EnterHeredocsInterpolableAtom([NotNull] RubyCommentsRemoverParser.HeredocsInterpolableAtomContext context) { }
	/// <summary>
	/// Exit a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsInterpolableAtom"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void ExitHeredocsInterpolableAtom([NotNull] RubyCommentsRemoverParser.HeredocsInterpolableAtomContext context) { }
	/// <summary>
	/// Enter a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsNonInterpolable"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void EnterHeredocsNonInterpolable([NotNull] RubyCommentsRemoverParser.HeredocsNonInterpolableContext context) { }
	/// <summary>
	/// Exit a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsNonInterpolable"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void ExitHeredocsNonInterpolable([NotNull] RubyCommentsRemoverParser.HeredocsNonInterpolableContext context) { }
	/// <summary>
	/// Enter a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsNonInterpolableAtom"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void EnterHeredocsNonInterpolableAtom([NotNull] RubyCommentsRemoverParser.HeredocsNonInterpolableAtomContext context) { }
	/// <summary>
	/// Exit a parse tree produced by <see cref="RubyCommentsRemoverParser.heredocsNonInterpolableAtom"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void ExitHeredocsNonInterpolableAtom([NotNull] RubyCommentsRemoverParser.HeredocsNonInterpolableAtomContext context) { }

	/// <inheritdoc/>
	/// <remarks>The default implementation does nothing.</remarks>
	public virtual void EnterEveryRule([NotNull] ParserRuleContext context) { }
	/// <inheritdoc/>
	/// <remarks>The default implementation does nothing.</remarks>
	public virtual void ExitEveryRule([NotNull] ParserRuleContext context) { }
	/// <inheritdoc/>
	/// <remarks>The default implementation does nothing.</remarks>
	public virtual void VisitTerminal([NotNull] ITerminalNode node) { }
	/// <inheritdoc/>
	/// <remarks>The default implementation does nothing.</remarks>
	public virtual void VisitErrorNode([NotNull] IErrorNode node) { }
}
} // namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.RubyCommentsRemover
