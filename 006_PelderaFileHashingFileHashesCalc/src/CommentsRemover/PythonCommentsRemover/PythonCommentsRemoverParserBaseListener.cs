using System;
using Antlr4.Runtime;
using Antlr4.Runtime.Misc;
using DFA = Antlr4.Runtime.Dfa.DFA;
using System.CodeDom.Compiler;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PythonCommentsRemover
{
using IParseTreeListener = Antlr4.Runtime.Tree.IParseTreeListener;
using IToken = Antlr4.Runtime.IToken;
using IErrorNode = Antlr4.Runtime.Tree.IErrorNode;
using ITerminalNode = Antlr4.Runtime.Tree.ITerminalNode;

/// <summary>
/// This class provides an empty implementation of <see cref="IPythonCommentsRemoverParserListener"/>
/// which can be extended to create a listener which only needs to handle a subset
/// of the available methods.
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
[System.CLSCompliant(false)]
public class PythonCommentsRemoverParserBaseListener : IPythonCommentsRemoverParserListener
{
	/// <summary>
	/// Enter a parse tree produced by <see
	/// cref="PythonCommentsRemoverParser.compilationUnit"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void EnterCompilationUnit([NotNull] PythonCommentsRemoverParser.CompilationUnitContext context) { }
	/// <summary>
	/// Exit a parse tree produced by <see
	/// cref="PythonCommentsRemoverParser.compilationUnit"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	public virtual void ExitCompilationUnit([NotNull] PythonCommentsRemoverParser.CompilationUnitContext context) { }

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
} // namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PythonCommentsRemover
