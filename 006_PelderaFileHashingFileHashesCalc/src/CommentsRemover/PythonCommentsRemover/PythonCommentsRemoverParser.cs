using System;
using System.Text;
using Antlr4.Runtime;
using Antlr4.Runtime.Atn;
using Antlr4.Runtime.Misc;
using DFA = Antlr4.Runtime.Dfa.DFA;
using System.CodeDom.Compiler;
using System.Linq;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PythonCommentsRemover
{
using Antlr4.Runtime.Misc;
using IParseTreeListener = Antlr4.Runtime.Tree.IParseTreeListener;
using ITerminalNode = Antlr4.Runtime.Tree.ITerminalNode;
using IToken = Antlr4.Runtime.IToken;

[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
[System.CLSCompliant(false)]
public class PythonCommentsRemoverParser : Parser {
	public const int
		STRING_LITERAL=1, SL_COMMENT=2, ML_COMMENT_FIRSTLINE=3, ML_STRING_LITERAL=4, 
		REST=5;
	public const int
		RULE_compilationUnit = 0;
	public const int EOF = -1;
	public static readonly string[] ruleNames = {
		"compilationUnit"
	};

	private static readonly string[] _LiteralNames = {
	};
	private static readonly string[] _SymbolicNames = {
		null, "STRING_LITERAL", "SL_COMMENT", "ML_COMMENT_FIRSTLINE", "ML_STRING_LITERAL", 
		"REST"
	};
	public static readonly IVocabulary DefaultVocabulary = new Vocabulary(_LiteralNames, _SymbolicNames);

	/// <summary>
	/// Gets the token names array.
	/// </summary>
	/// <remarks>
	/// Gets the token names array.
	/// <para>This usage of this property is deprecated: Use <see cref="Vocabulary"/>
	/// instead.</para>
	/// </remarks>
	[System.Obsolete("Use Vocabulary instead.")]
	public static readonly string[] tokenNames = GenerateTokenNames(DefaultVocabulary, _SymbolicNames.Length);

	private static string[] GenerateTokenNames(IVocabulary vocabulary, int length) {
		string[] tokenNames = new string[length];
		for (int i = 0; i < tokenNames.Length; i++) {
			tokenNames[i] = vocabulary.GetLiteralName(i);
			if (tokenNames[i] == null) {
				tokenNames[i] = vocabulary.GetSymbolicName(i);
			}

			if (tokenNames[i] == null) {
				tokenNames[i] = "<INVALID>";
			}
		}

		return tokenNames;
	}

	[System.Obsolete("Use IRecognizer.Vocabulary instead.")]
	public override string[] TokenNames {
		get {
			return tokenNames;
		}
	}

	[NotNull]
	public override IVocabulary Vocabulary
	{
		get
		{
			return DefaultVocabulary;
		}
	}

	public override string GrammarFileName { get { return "PythonCommentsRemoverParser.g4"; } }

	public override string[] RuleNames { get { return ruleNames; } }

	public override string SerializedAtn { get { return _serializedATN; } }

	private void ReplaceWithEmpty(string text) {
		string[] lineBreaks = { "\r\n", "\n", "\\\r\n", "\\\n" };
		text.Split(lineBreaks, StringSplitOptions.None)
			.Select(line => string.Empty)
			.Aggregate(newContext, (sb, line) => sb.Append(line).Append(Environment.NewLine));
		newContext.Length -= Environment.NewLine.Length;
	}

	private void ProcessNotAComment(string text) {
		newContext.Append(text);
	}

	private void ProcessComment(string text) {
		ReplaceWithEmpty(text);
	}

	public StringBuilder newContext = new StringBuilder();

	public PythonCommentsRemoverParser(ITokenStream input)
		: base(input)
	{
		_interp = new ParserATNSimulator(this, _ATN);
	}
	public class CompilationUnitContext : ParserRuleContext {
		public IToken _ML_STRING_LITERAL;
		public ITerminalNode[] ML_STRING_LITERAL() { return GetTokens(PythonCommentsRemoverParser.ML_STRING_LITERAL); }
		public ITerminalNode ML_STRING_LITERAL(int i) {
			return GetToken(PythonCommentsRemoverParser.ML_STRING_LITERAL, i);
		}
		public IToken _STRING_LITERAL;
		public ITerminalNode[] STRING_LITERAL() { return GetTokens(PythonCommentsRemoverParser.STRING_LITERAL); }
		public ITerminalNode STRING_LITERAL(int i) {
			return GetToken(PythonCommentsRemoverParser.STRING_LITERAL, i);
		}
		public IToken _SL_COMMENT;
		public ITerminalNode[] SL_COMMENT() { return GetTokens(PythonCommentsRemoverParser.SL_COMMENT); }
		public ITerminalNode SL_COMMENT(int i) {
			return GetToken(PythonCommentsRemoverParser.SL_COMMENT, i);
		}
		public IToken _ML_COMMENT_FIRSTLINE;
		public ITerminalNode[] ML_COMMENT_FIRSTLINE() { return GetTokens(PythonCommentsRemoverParser.ML_COMMENT_FIRSTLINE); }
		public ITerminalNode ML_COMMENT_FIRSTLINE(int i) {
			return GetToken(PythonCommentsRemoverParser.ML_COMMENT_FIRSTLINE, i);
		}
		public IToken _REST;
		public ITerminalNode[] REST() { return GetTokens(PythonCommentsRemoverParser.REST); }
		public ITerminalNode REST(int i) {
			return GetToken(PythonCommentsRemoverParser.REST, i);
		}
		public CompilationUnitContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_compilationUnit; } }
		public override void EnterRule(IParseTreeListener listener) {
			IPythonCommentsRemoverParserListener typedListener = listener as IPythonCommentsRemoverParserListener;
			if (typedListener != null) typedListener.EnterCompilationUnit(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IPythonCommentsRemoverParserListener typedListener = listener as IPythonCommentsRemoverParserListener;
			if (typedListener != null) typedListener.ExitCompilationUnit(this);
		}
		public override TResult Accept<TResult>(Antlr4.Runtime.Tree.IParseTreeVisitor<TResult> visitor) {
			IPythonCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IPythonCommentsRemoverParserVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitCompilationUnit(this);
			else return visitor.VisitChildren(this);
		}
	}

	[RuleVersion(0)]
	public CompilationUnitContext compilationUnit() {
		CompilationUnitContext _localctx = new CompilationUnitContext(_ctx, State);
		EnterRule(_localctx, 0, RULE_compilationUnit);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 14;
			_errHandler.Sync(this);
			_la = _input.La(1);
			while ((((_la) & ~0x3f) == 0 && ((1L << _la) & ((1L << STRING_LITERAL) | (1L << SL_COMMENT) | (1L << ML_COMMENT_FIRSTLINE) | (1L << ML_STRING_LITERAL) | (1L << REST))) != 0)) {
				{
				State = 12;
				_errHandler.Sync(this);
				switch (_input.La(1)) {
				case ML_STRING_LITERAL:
					{
					State = 2; _localctx._ML_STRING_LITERAL = Match(ML_STRING_LITERAL);
					ProcessNotAComment((_localctx._ML_STRING_LITERAL != null) ? _localctx._ML_STRING_LITERAL.Text : null);
					}
					break;
				case STRING_LITERAL:
					{
					State = 4; _localctx._STRING_LITERAL = Match(STRING_LITERAL);
					ProcessNotAComment((_localctx._STRING_LITERAL != null) ? _localctx._STRING_LITERAL.Text : null);
					}
					break;
				case SL_COMMENT:
					{
					State = 6; _localctx._SL_COMMENT = Match(SL_COMMENT);
					ProcessComment((_localctx._SL_COMMENT != null) ? _localctx._SL_COMMENT.Text : null);
					}
					break;
				case ML_COMMENT_FIRSTLINE:
					{
					State = 8; _localctx._ML_COMMENT_FIRSTLINE = Match(ML_COMMENT_FIRSTLINE);
					ProcessComment((_localctx._ML_COMMENT_FIRSTLINE != null) ? _localctx._ML_COMMENT_FIRSTLINE.Text : null);
					}
					break;
				case REST:
					{
					State = 10; _localctx._REST = Match(REST);
					ProcessNotAComment((_localctx._REST != null) ? _localctx._REST.Text : null);
					}
					break;
				default:
					throw new NoViableAltException(this);
				}
				}
				State = 16;
				_errHandler.Sync(this);
				_la = _input.La(1);
			}
			}
		}
		catch (RecognitionException re) {
			_localctx.exception = re;
			_errHandler.ReportError(this, re);
			_errHandler.Recover(this, re);
		}
		finally {
			ExitRule();
		}
		return _localctx;
	}

	public static readonly string _serializedATN = "\x3\xAF6F\x8320\x479D\xB75C\x4880\x1605\x191C\xAB37\x3\a\x14\x4\x2\t\x2"+
		"\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\a\x2\xF\n"+
		"\x2\f\x2\xE\x2\x12\v\x2\x3\x2\x2\x2\x2\x3\x2\x2\x2\x2\x17\x2\x10\x3\x2"+
		"\x2\x2\x4\x5\a\x6\x2\x2\x5\xF\b\x2\x1\x2\x6\a\a\x3\x2\x2\a\xF\b\x2\x1"+
		"\x2\b\t\a\x4\x2\x2\t\xF\b\x2\x1\x2\n\v\a\x5\x2\x2\v\xF\b\x2\x1\x2\f\r"+
		"\a\a\x2\x2\r\xF\b\x2\x1\x2\xE\x4\x3\x2\x2\x2\xE\x6\x3\x2\x2\x2\xE\b\x3"+
		"\x2\x2\x2\xE\n\x3\x2\x2\x2\xE\f\x3\x2\x2\x2\xF\x12\x3\x2\x2\x2\x10\xE"+
		"\x3\x2\x2\x2\x10\x11\x3\x2\x2\x2\x11\x3\x3\x2\x2\x2\x12\x10\x3\x2\x2\x2"+
		"\x4\xE\x10";
	public static readonly ATN _ATN =
		new ATNDeserializer().Deserialize(_serializedATN.ToCharArray());
}
} // namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PythonCommentsRemover
