using System;
using Antlr4.Runtime;
using Antlr4.Runtime.Misc;
using DFA = Antlr4.Runtime.Dfa.DFA;
using System.CodeDom.Compiler;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PythonCommentsRemover
{
using Antlr4.Runtime.Misc;
using ITerminalNode = Antlr4.Runtime.Tree.ITerminalNode;

/// <summary>
/// This class provides an empty implementation of <see cref="IPythonCommentsRemoverParserVisitor{Result}"/>,
/// which can be extended to create a visitor which only needs to handle a subset
/// of the available methods.
/// </summary>
/// <typeparam name="Result">The return type of the visit operation.</typeparam>
[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
[System.CLSCompliant(false)]
public class PythonCommentsRemoverParserBaseVisitor<Result> : Antlr4.Runtime.Tree.AbstractParseTreeVisitor<Result>, IPythonCommentsRemoverParserVisitor<Result> {
	/// <summary>
	/// Visit a parse tree produced by <see
	/// cref="PythonCommentsRemoverParser.compilationUnit"/>.
	/// <para>
	/// The default implementation returns the result of calling
	/// <see cref="Antlr4.Runtime.Tree.AbstractParseTreeVisitor{Result}.VisitChildren(Antlr4.Runtime.Tree.IRuleNode)"/>
	/// on <paramref name="context"/>.
	/// </para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	/// <return>The visitor result.</return>
	public virtual Result VisitCompilationUnit([NotNull] PythonCommentsRemoverParser.CompilationUnitContext context) { return VisitChildren(context); }
}
} // namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PythonCommentsRemover
