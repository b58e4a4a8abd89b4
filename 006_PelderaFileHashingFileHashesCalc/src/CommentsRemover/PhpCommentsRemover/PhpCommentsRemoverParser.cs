using System;
using System.CodeDom.Compiler;
using Antlr4.Runtime;
using Antlr4.Runtime.Atn;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;
using DFA = Antlr4.Runtime.Dfa.DFA;
using System.Text;
using System.Linq;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PhpCommentsRemover
{
	[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6"), System.CLSCompliant(false)]
	public class PhpCommentsRemoverParser : Parser 
	{
		public StringBuilder newContext = new StringBuilder();

		// @params[text]
		private void ReplaceWithEmpty(string text) {
			var lines = text.Split(new[]{"\r\n","\n","\\\r\n","\\\n"}, StringSplitOptions.None).Select(line => string.Empty);
			var i = lines.Aggregate(newContext, (sb, line) => sb.Append(line).Append(Environment.NewLine));
			i.Length -= Environment.NewLine.Length;//last one does not need newline
		}

		private void ProcessNotAComment(string text)
		{
			newContext.Append(text);
		}

		private void ProcessComment(string text)
		{
			ReplaceWithEmpty(text);
		}

		public const int
			PHP_START=1, REST=2, PHP_END=3, ML_COMMENT=4, SL_COMMENT=5, SHELL_STYLE_COMMENT=6, 
			BACK_QUOTE_STRING=7, SINGLE_QUOTE_STRING=8, DOUBLE_QUOTE=9, CURLY_END=10, NOWDOC_START=11, 
			HEREDOC_START=12, PHP_REST=13, CURLY_DOLLAR=14, DOUBLE_QUOTEININTERPOLATION=15, 
			INTERPOLATIONSTRING_REST=16, HEREDOC_END=17, HEREDOC_CURLY_DOLLAR=18, 
			HEREDOC_REST=19, NOWDOC_END=20, NOWDOC_REST=21;
		public const int
			RULE_compilationUnit = 0, RULE_templatePHP = 1, RULE_templateStringInterpolation = 2, 
			RULE_templateCurlyDollar = 3, RULE_templateHereDoc = 4, RULE_hereDocsBody = 5, 
			RULE_templateNowDoc = 6, RULE_nowdocsRest = 7;
		public const int EOF = -1;
		public static readonly string[] ruleNames = {
			"compilationUnit", "templatePHP", "templateStringInterpolation", "templateCurlyDollar", 
			"templateHereDoc", "hereDocsBody", "templateNowDoc", "nowdocsRest"
		};

		private static readonly string[] _LiteralNames = {
			null, null, null, null, null, null, null, null, null, null, null, null, 
			null, null, "'{$'"
		};
		private static readonly string[] _SymbolicNames = {
			null, "PHP_START", "REST", "PHP_END", "ML_COMMENT", "SL_COMMENT", "SHELL_STYLE_COMMENT", 
			"BACK_QUOTE_STRING", "SINGLE_QUOTE_STRING", "DOUBLE_QUOTE", "CURLY_END", 
			"NOWDOC_START", "HEREDOC_START", "PHP_REST", "CURLY_DOLLAR", "DOUBLE_QUOTEININTERPOLATION", 
			"INTERPOLATIONSTRING_REST", "HEREDOC_END", "HEREDOC_CURLY_DOLLAR", "HEREDOC_REST", 
			"NOWDOC_END", "NOWDOC_REST"
		};
		public static readonly IVocabulary DefaultVocabulary = new Vocabulary(_LiteralNames, _SymbolicNames);

		[NotNull]
		public override IVocabulary Vocabulary
		{
			get
			{
				return DefaultVocabulary;
			}
		}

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

		public override string GrammarFileName { get { return "PhpCommentsRemoverParser.g4"; } }

		public override string[] RuleNames { get { return ruleNames; } }

		public override string SerializedAtn { get { return _serializedATN; } }

		public static readonly string _serializedATN = "\x3\xAF6F\x8320\x479D\xB75C\x4880\x1605\x191C\xAB37\x3\x17x\x4\x2\t\x2"+
		"\x4\x3\t\x3\x4\x4\t\x4\x4\x5\t\x5\x4\x6\t\x6\x4\a\t\a\x4\b\t\b\x4\t\t"+
		"\t\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\a\x2\x1A\n\x2\f\x2\xE\x2"+
		"\x1D\v\x2\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3"+
		"\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3"+
		"\x3\x3\x3\x5\x3\x36\n\x3\x3\x4\x3\x4\x3\x4\a\x4;\n\x4\f\x4\xE\x4>\v\x4"+
		"\x3\x4\x3\x4\x3\x4\x3\x5\x3\x5\x3\x5\x3\x5\x3\x5\a\x5H\n\x5\f\x5\xE\x5"+
		"K\v\x5\x3\x5\x3\x5\x5\x5O\n\x5\x3\x6\x3\x6\x3\x6\a\x6T\n\x6\f\x6\xE\x6"+
		"W\v\x6\x3\x6\x3\x6\x3\x6\x3\a\x3\a\x3\a\x3\a\x3\a\a\a\x61\n\a\f\a\xE\a"+
		"\x64\v\a\x3\a\x3\a\x5\ah\n\a\x3\b\x3\b\x3\b\a\bm\n\b\f\b\xE\bp\v\b\x3"+
		"\b\x3\b\x3\b\x3\t\x3\t\x3\t\x3\t\x2\x2\x2\n\x2\x2\x4\x2\x6\x2\b\x2\n\x2"+
		"\f\x2\xE\x2\x10\x2\x2\x2\x82\x2\x1B\x3\x2\x2\x2\x4\x35\x3\x2\x2\x2\x6"+
		"\x37\x3\x2\x2\x2\bN\x3\x2\x2\x2\nP\x3\x2\x2\x2\fg\x3\x2\x2\x2\xEi\x3\x2"+
		"\x2\x2\x10t\x3\x2\x2\x2\x12\x13\a\x3\x2\x2\x13\x1A\b\x2\x1\x2\x14\x15"+
		"\a\x4\x2\x2\x15\x1A\b\x2\x1\x2\x16\x17\x5\x4\x3\x2\x17\x18\b\x2\x1\x2"+
		"\x18\x1A\x3\x2\x2\x2\x19\x12\x3\x2\x2\x2\x19\x14\x3\x2\x2\x2\x19\x16\x3"+
		"\x2\x2\x2\x1A\x1D\x3\x2\x2\x2\x1B\x19\x3\x2\x2\x2\x1B\x1C\x3\x2\x2\x2"+
		"\x1C\x3\x3\x2\x2\x2\x1D\x1B\x3\x2\x2\x2\x1E\x1F\a\x5\x2\x2\x1F\x36\b\x3"+
		"\x1\x2 !\a\n\x2\x2!\x36\b\x3\x1\x2\"#\a\x6\x2\x2#\x36\b\x3\x1\x2$%\a\a"+
		"\x2\x2%\x36\b\x3\x1\x2&\'\a\b\x2\x2\'\x36\b\x3\x1\x2()\a\t\x2\x2)\x36"+
		"\b\x3\x1\x2*+\x5\x6\x4\x2+,\b\x3\x1\x2,\x36\x3\x2\x2\x2-.\x5\n\x6\x2."+
		"/\b\x3\x1\x2/\x36\x3\x2\x2\x2\x30\x31\x5\xE\b\x2\x31\x32\b\x3\x1\x2\x32"+
		"\x36\x3\x2\x2\x2\x33\x34\a\xF\x2\x2\x34\x36\b\x3\x1\x2\x35\x1E\x3\x2\x2"+
		"\x2\x35 \x3\x2\x2\x2\x35\"\x3\x2\x2\x2\x35$\x3\x2\x2\x2\x35&\x3\x2\x2"+
		"\x2\x35(\x3\x2\x2\x2\x35*\x3\x2\x2\x2\x35-\x3\x2\x2\x2\x35\x30\x3\x2\x2"+
		"\x2\x35\x33\x3\x2\x2\x2\x36\x5\x3\x2\x2\x2\x37\x38\a\v\x2\x2\x38<\b\x4"+
		"\x1\x2\x39;\x5\b\x5\x2:\x39\x3\x2\x2\x2;>\x3\x2\x2\x2<:\x3\x2\x2\x2<="+
		"\x3\x2\x2\x2=?\x3\x2\x2\x2><\x3\x2\x2\x2?@\a\x11\x2\x2@\x41\b\x4\x1\x2"+
		"\x41\a\x3\x2\x2\x2\x42\x43\a\x12\x2\x2\x43O\b\x5\x1\x2\x44\x45\a\x10\x2"+
		"\x2\x45I\b\x5\x1\x2\x46H\x5\x4\x3\x2G\x46\x3\x2\x2\x2HK\x3\x2\x2\x2IG"+
		"\x3\x2\x2\x2IJ\x3\x2\x2\x2JL\x3\x2\x2\x2KI\x3\x2\x2\x2LM\a\f\x2\x2MO\b"+
		"\x5\x1\x2N\x42\x3\x2\x2\x2N\x44\x3\x2\x2\x2O\t\x3\x2\x2\x2PQ\a\xE\x2\x2"+
		"QU\b\x6\x1\x2RT\x5\f\a\x2SR\x3\x2\x2\x2TW\x3\x2\x2\x2US\x3\x2\x2\x2UV"+
		"\x3\x2\x2\x2VX\x3\x2\x2\x2WU\x3\x2\x2\x2XY\a\x13\x2\x2YZ\b\x6\x1\x2Z\v"+
		"\x3\x2\x2\x2[\\\a\x15\x2\x2\\h\b\a\x1\x2]^\a\x14\x2\x2^\x62\b\a\x1\x2"+
		"_\x61\x5\x4\x3\x2`_\x3\x2\x2\x2\x61\x64\x3\x2\x2\x2\x62`\x3\x2\x2\x2\x62"+
		"\x63\x3\x2\x2\x2\x63\x65\x3\x2\x2\x2\x64\x62\x3\x2\x2\x2\x65\x66\a\f\x2"+
		"\x2\x66h\b\a\x1\x2g[\x3\x2\x2\x2g]\x3\x2\x2\x2h\r\x3\x2\x2\x2ij\a\r\x2"+
		"\x2jn\b\b\x1\x2km\x5\x10\t\x2lk\x3\x2\x2\x2mp\x3\x2\x2\x2nl\x3\x2\x2\x2"+
		"no\x3\x2\x2\x2oq\x3\x2\x2\x2pn\x3\x2\x2\x2qr\a\x16\x2\x2rs\b\b\x1\x2s"+
		"\xF\x3\x2\x2\x2tu\a\x17\x2\x2uv\b\t\x1\x2v\x11\x3\x2\x2\x2\f\x19\x1B\x35"+
		"<INU\x62gn";
		public static readonly ATN _ATN =
			new ATNDeserializer().Deserialize(_serializedATN.ToCharArray());

		public PhpCommentsRemoverParser(ITokenStream input) : base(input)
		{
			_interp = new ParserATNSimulator(this,_ATN);
		}
		public class CompilationUnitContext : ParserRuleContext {
			public IToken _PHP_START;
			public IToken _REST;
			public ITerminalNode[] PHP_START() { return GetTokens(PhpCommentsRemoverParser.PHP_START); }
			public ITerminalNode PHP_START(int i) {
				return GetToken(PhpCommentsRemoverParser.PHP_START, i);
			}
			public ITerminalNode[] REST() { return GetTokens(PhpCommentsRemoverParser.REST); }
			public ITerminalNode REST(int i) {
				return GetToken(PhpCommentsRemoverParser.REST, i);
			}
			public TemplatePHPContext[] templatePHP() {
				return GetRuleContexts<TemplatePHPContext>();
			}
			public TemplatePHPContext templatePHP(int i) {
				return GetRuleContext<TemplatePHPContext>(i);
			}
			public CompilationUnitContext(ParserRuleContext parent, int invokingState)
				: base(parent, invokingState)
			{
			}
			public override int RuleIndex { get { return RULE_compilationUnit; } }
			public override void EnterRule(IParseTreeListener listener)
			{
				IPhpCommentsRemoverParserListener typedListener = listener as IPhpCommentsRemoverParserListener;
				if (typedListener != null) typedListener.EnterCompilationUnit(this);
			}
			public override void ExitRule(IParseTreeListener listener)
			{
				IPhpCommentsRemoverParserListener typedListener = listener as IPhpCommentsRemoverParserListener;
				if (typedListener != null) typedListener.ExitCompilationUnit(this);
			}
			public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor)
			{
				IPhpCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IPhpCommentsRemoverParserVisitor<TResult>;
				if (typedVisitor != null) return typedVisitor.VisitCompilationUnit(this);
				else return visitor.VisitChildren(this);
			}
		}

		[RuleVersion(0)]
		public CompilationUnitContext compilationUnit() {
			CompilationUnitContext _localctx = new CompilationUnitContext(Context, State);
			EnterRule(_localctx, 0, RULE_compilationUnit);
			int _la;
			try {
				EnterOuterAlt(_localctx, 1);
				{
				State = 25;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
				while ((((_la) & ~0x3f) == 0 && ((1L << _la) & ((1L << PHP_START) | (1L << REST) | (1L << PHP_END) | (1L << ML_COMMENT) | (1L << SL_COMMENT) | (1L << SHELL_STYLE_COMMENT) | (1L << BACK_QUOTE_STRING) | (1L << SINGLE_QUOTE_STRING) | (1L << DOUBLE_QUOTE) | (1L << NOWDOC_START) | (1L << HEREDOC_START) | (1L << PHP_REST))) != 0)) {
					{
					State = 23;
					ErrorHandler.Sync(this);
					switch (_input.La(1)) {
					case PHP_START:
						{
						State = 16; _localctx._PHP_START = Match(PHP_START);
						ProcessNotAComment(_localctx._PHP_START != null ? _localctx._PHP_START.Text : null);
						}
						break;
					case REST:
						{
						State = 18; _localctx._REST = Match(REST);
						ProcessNotAComment(_localctx._REST != null ? _localctx._REST.Text : null);
						}
						break;
					case PHP_END:
					case ML_COMMENT:
					case SL_COMMENT:
					case SHELL_STYLE_COMMENT:
					case BACK_QUOTE_STRING:
					case SINGLE_QUOTE_STRING:
					case DOUBLE_QUOTE:
					case NOWDOC_START:
					case HEREDOC_START:
					case PHP_REST:
						{
						State = 20; templatePHP();
						}
						break;
					default:
						throw new NoViableAltException(this);
					}
					}
					State = 27;
					ErrorHandler.Sync(this);
					_la = _input.La(1);
				}
				}
			}
			catch (RecognitionException re) {
				_localctx.exception = re;
				ErrorHandler.ReportError(this, re);
				ErrorHandler.Recover(this, re);
			}
			finally {
				ExitRule();
			}
			return _localctx;
		}

		public class TemplatePHPContext : ParserRuleContext {
			public IToken _PHP_END;
			public IToken _SINGLE_QUOTE_STRING;
			public IToken _ML_COMMENT;
			public IToken _SL_COMMENT;
			public IToken _SHELL_STYLE_COMMENT;
			public IToken _BACK_QUOTE_STRING;
			public IToken _PHP_REST;
			public ITerminalNode PHP_END() { return GetToken(PhpCommentsRemoverParser.PHP_END, 0); }
			public ITerminalNode SINGLE_QUOTE_STRING() { return GetToken(PhpCommentsRemoverParser.SINGLE_QUOTE_STRING, 0); }
			public ITerminalNode ML_COMMENT() { return GetToken(PhpCommentsRemoverParser.ML_COMMENT, 0); }
			public ITerminalNode SL_COMMENT() { return GetToken(PhpCommentsRemoverParser.SL_COMMENT, 0); }
			public ITerminalNode SHELL_STYLE_COMMENT() { return GetToken(PhpCommentsRemoverParser.SHELL_STYLE_COMMENT, 0); }
			public ITerminalNode BACK_QUOTE_STRING() { return GetToken(PhpCommentsRemoverParser.BACK_QUOTE_STRING, 0); }
			public TemplateStringInterpolationContext templateStringInterpolation() {
				return GetRuleContext<TemplateStringInterpolationContext>(0);
			}
			public TemplateHereDocContext templateHereDoc() {
				return GetRuleContext<TemplateHereDocContext>(0);
			}
			public TemplateNowDocContext templateNowDoc() {
				return GetRuleContext<TemplateNowDocContext>(0);
			}
			public ITerminalNode PHP_REST() { return GetToken(PhpCommentsRemoverParser.PHP_REST, 0); }
			public TemplatePHPContext(ParserRuleContext parent, int invokingState)
				: base(parent, invokingState)
			{
			}
			public override int RuleIndex { get { return RULE_templatePHP; } }
			public override void EnterRule(IParseTreeListener listener)
			{
				IPhpCommentsRemoverParserListener typedListener = listener as IPhpCommentsRemoverParserListener;
				if (typedListener != null) typedListener.EnterTemplatePHP(this);
			}
			public override void ExitRule(IParseTreeListener listener)
			{
				IPhpCommentsRemoverParserListener typedListener = listener as IPhpCommentsRemoverParserListener;
				if (typedListener != null) typedListener.ExitTemplatePHP(this);
			}
			public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor)
			{
				IPhpCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IPhpCommentsRemoverParserVisitor<TResult>;
				if (typedVisitor != null) return typedVisitor.VisitTemplatePHP(this);
				else return visitor.VisitChildren(this);
			}
		}

		[RuleVersion(0)]
		public TemplatePHPContext templatePHP() {
			TemplatePHPContext _localctx = new TemplatePHPContext(Context, State);
			EnterRule(_localctx, 2, RULE_templatePHP);
			try {
				State = 51;
				ErrorHandler.Sync(this);
				switch (_input.La(1)) {
				case PHP_END:
					EnterOuterAlt(_localctx, 1);
					{
					State = 28; _localctx._PHP_END = Match(PHP_END);
					ProcessNotAComment(_localctx._PHP_END != null ? _localctx._PHP_END.Text : null);
					}
					break;
				case SINGLE_QUOTE_STRING:
					EnterOuterAlt(_localctx, 2);
					{
					State = 30; _localctx._SINGLE_QUOTE_STRING = Match(SINGLE_QUOTE_STRING);
					ProcessNotAComment(_localctx._SINGLE_QUOTE_STRING != null ? _localctx._SINGLE_QUOTE_STRING.Text : null);
					}
					break;
				case ML_COMMENT:
					EnterOuterAlt(_localctx, 3);
					{
					State = 32; _localctx._ML_COMMENT = Match(ML_COMMENT);
					ProcessComment(_localctx._ML_COMMENT != null ? _localctx._ML_COMMENT.Text : null);
					}
					break;
				case SL_COMMENT:
					EnterOuterAlt(_localctx, 4);
					{
					State = 34; _localctx._SL_COMMENT = Match(SL_COMMENT);
					ProcessComment(_localctx._SL_COMMENT != null ? _localctx._SL_COMMENT.Text : null);
					}
					break;
				case SHELL_STYLE_COMMENT:
					EnterOuterAlt(_localctx, 5);
					{
					State = 36; _localctx._SHELL_STYLE_COMMENT = Match(SHELL_STYLE_COMMENT);
					ProcessComment(_localctx._SHELL_STYLE_COMMENT != null ? _localctx._SHELL_STYLE_COMMENT.Text : null);
					}
					break;
				case BACK_QUOTE_STRING:
					EnterOuterAlt(_localctx, 6);
					{
					State = 38; _localctx._BACK_QUOTE_STRING = Match(BACK_QUOTE_STRING);
					ProcessNotAComment(_localctx._BACK_QUOTE_STRING != null ? _localctx._BACK_QUOTE_STRING.Text : null);
					}
					break;
				case DOUBLE_QUOTE:
					EnterOuterAlt(_localctx, 7);
					{
					State = 40; templateStringInterpolation();
					}
					break;
				case HEREDOC_START:
					EnterOuterAlt(_localctx, 8);
					{
					State = 43; templateHereDoc();
					}
					break;
				case NOWDOC_START:
					EnterOuterAlt(_localctx, 9);
					{
					State = 46; templateNowDoc();
					}
					break;
				case PHP_REST:
					EnterOuterAlt(_localctx, 10);
					{
					State = 49; _localctx._PHP_REST = Match(PHP_REST);
					ProcessNotAComment(_localctx._PHP_REST != null ? _localctx._PHP_REST.Text : null);
					}
					break;
				default:
					throw new NoViableAltException(this);
				}
			}
			catch (RecognitionException re) {
				_localctx.exception = re;
				ErrorHandler.ReportError(this, re);
				ErrorHandler.Recover(this, re);
			}
			finally {
				ExitRule();
			}
			return _localctx;
		}

		public class TemplateStringInterpolationContext : ParserRuleContext {
			public IToken _DOUBLE_QUOTE;
			public IToken _DOUBLE_QUOTEININTERPOLATION;
			public ITerminalNode DOUBLE_QUOTE() { return GetToken(PhpCommentsRemoverParser.DOUBLE_QUOTE, 0); }
			public ITerminalNode DOUBLE_QUOTEININTERPOLATION() { return GetToken(PhpCommentsRemoverParser.DOUBLE_QUOTEININTERPOLATION, 0); }
			public TemplateCurlyDollarContext[] templateCurlyDollar() {
				return GetRuleContexts<TemplateCurlyDollarContext>();
			}
			public TemplateCurlyDollarContext templateCurlyDollar(int i) {
				return GetRuleContext<TemplateCurlyDollarContext>(i);
			}
			public TemplateStringInterpolationContext(ParserRuleContext parent, int invokingState)
				: base(parent, invokingState)
			{
			}
			public override int RuleIndex { get { return RULE_templateStringInterpolation; } }
			public override void EnterRule(IParseTreeListener listener)
			{
				IPhpCommentsRemoverParserListener typedListener = listener as IPhpCommentsRemoverParserListener;
				if (typedListener != null) typedListener.EnterTemplateStringInterpolation(this);
			}
			public override void ExitRule(IParseTreeListener listener)
			{
				IPhpCommentsRemoverParserListener typedListener = listener as IPhpCommentsRemoverParserListener;
				if (typedListener != null) typedListener.ExitTemplateStringInterpolation(this);
			}
			public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor)
			{
				IPhpCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IPhpCommentsRemoverParserVisitor<TResult>;
				if (typedVisitor != null) return typedVisitor.VisitTemplateStringInterpolation(this);
				else return visitor.VisitChildren(this);
			}
		}

		[RuleVersion(0)]
		public TemplateStringInterpolationContext templateStringInterpolation() {
			TemplateStringInterpolationContext _localctx = new TemplateStringInterpolationContext(Context, State);
			EnterRule(_localctx, 4, RULE_templateStringInterpolation);
			int _la;
			try {
				EnterOuterAlt(_localctx, 1);
				{
				State = 53; _localctx._DOUBLE_QUOTE = Match(DOUBLE_QUOTE);
				ProcessNotAComment(_localctx._DOUBLE_QUOTE != null ? _localctx._DOUBLE_QUOTE.Text : null);
				State = 58;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
				while (_la==CURLY_DOLLAR || _la==INTERPOLATIONSTRING_REST) {
					{
					{
					State = 55; templateCurlyDollar();
					}
					}
					State = 60;
					ErrorHandler.Sync(this);
					_la = _input.La(1);
				}
				State = 61; _localctx._DOUBLE_QUOTEININTERPOLATION = Match(DOUBLE_QUOTEININTERPOLATION);
				ProcessNotAComment(_localctx._DOUBLE_QUOTEININTERPOLATION != null ? _localctx._DOUBLE_QUOTEININTERPOLATION.Text : null);
				}
			}
			catch (RecognitionException re) {
				_localctx.exception = re;
				ErrorHandler.ReportError(this, re);
				ErrorHandler.Recover(this, re);
			}
			finally {
				ExitRule();
			}
			return _localctx;
		}

		public class TemplateCurlyDollarContext : ParserRuleContext {
			public IToken _INTERPOLATIONSTRING_REST;
			public IToken _CURLY_DOLLAR;
			public IToken _CURLY_END;
			public ITerminalNode INTERPOLATIONSTRING_REST() { return GetToken(PhpCommentsRemoverParser.INTERPOLATIONSTRING_REST, 0); }
			public ITerminalNode CURLY_DOLLAR() { return GetToken(PhpCommentsRemoverParser.CURLY_DOLLAR, 0); }
			public ITerminalNode CURLY_END() { return GetToken(PhpCommentsRemoverParser.CURLY_END, 0); }
			public TemplatePHPContext[] templatePHP() {
				return GetRuleContexts<TemplatePHPContext>();
			}
			public TemplatePHPContext templatePHP(int i) {
				return GetRuleContext<TemplatePHPContext>(i);
			}
			public TemplateCurlyDollarContext(ParserRuleContext parent, int invokingState)
				: base(parent, invokingState)
			{
			}
			public override int RuleIndex { get { return RULE_templateCurlyDollar; } }
			public override void EnterRule(IParseTreeListener listener)
			{
				IPhpCommentsRemoverParserListener typedListener = listener as IPhpCommentsRemoverParserListener;
				if (typedListener != null) typedListener.EnterTemplateCurlyDollar(this);
			}
			public override void ExitRule(IParseTreeListener listener)
			{
				IPhpCommentsRemoverParserListener typedListener = listener as IPhpCommentsRemoverParserListener;
				if (typedListener != null) typedListener.ExitTemplateCurlyDollar(this);
			}
			public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor)
			{
				IPhpCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IPhpCommentsRemoverParserVisitor<TResult>;
				if (typedVisitor != null) return typedVisitor.VisitTemplateCurlyDollar(this);
				else return visitor.VisitChildren(this);
			}
		}

		[RuleVersion(0)]
		public TemplateCurlyDollarContext templateCurlyDollar() {
			TemplateCurlyDollarContext _localctx = new TemplateCurlyDollarContext(Context, State);
			EnterRule(_localctx, 6, RULE_templateCurlyDollar);
			int _la;
			try {
				State = 76;
				ErrorHandler.Sync(this);
				switch (_input.La(1)) {
				case INTERPOLATIONSTRING_REST:
					EnterOuterAlt(_localctx, 1);
					{
					State = 64; _localctx._INTERPOLATIONSTRING_REST = Match(INTERPOLATIONSTRING_REST);
					ProcessNotAComment(_localctx._INTERPOLATIONSTRING_REST != null ? _localctx._INTERPOLATIONSTRING_REST.Text : null);
					}
					break;
				case CURLY_DOLLAR:
					EnterOuterAlt(_localctx, 2);
					{
					State = 66; _localctx._CURLY_DOLLAR = Match(CURLY_DOLLAR);
					ProcessNotAComment(_localctx._CURLY_DOLLAR != null ? _localctx._CURLY_DOLLAR.Text : null);
					State = 71;
					ErrorHandler.Sync(this);
					_la = _input.La(1);
					while ((((_la) & ~0x3f) == 0 && ((1L << _la) & ((1L << PHP_END) | (1L << ML_COMMENT) | (1L << SL_COMMENT) | (1L << SHELL_STYLE_COMMENT) | (1L << BACK_QUOTE_STRING) | (1L << SINGLE_QUOTE_STRING) | (1L << DOUBLE_QUOTE) | (1L << NOWDOC_START) | (1L << HEREDOC_START) | (1L << PHP_REST))) != 0)) {
						{
						{
						State = 68; templatePHP();
						}
						}
						State = 73;
						ErrorHandler.Sync(this);
						_la = _input.La(1);
					}
					State = 74; _localctx._CURLY_END = Match(CURLY_END);
					ProcessNotAComment(_localctx._CURLY_END != null ? _localctx._CURLY_END.Text : null);
					}
					break;
				default:
					throw new NoViableAltException(this);
				}
			}
			catch (RecognitionException re) {
				_localctx.exception = re;
				ErrorHandler.ReportError(this, re);
				ErrorHandler.Recover(this, re);
			}
			finally {
				ExitRule();
			}
			return _localctx;
		}

		public class TemplateHereDocContext : ParserRuleContext {
			public IToken _HEREDOC_START;
			public IToken _HEREDOC_END;
			public ITerminalNode HEREDOC_START() { return GetToken(PhpCommentsRemoverParser.HEREDOC_START, 0); }
			public ITerminalNode HEREDOC_END() { return GetToken(PhpCommentsRemoverParser.HEREDOC_END, 0); }
			public HereDocsBodyContext[] hereDocsBody() {
				return GetRuleContexts<HereDocsBodyContext>();
			}
			public HereDocsBodyContext hereDocsBody(int i) {
				return GetRuleContext<HereDocsBodyContext>(i);
			}
			public TemplateHereDocContext(ParserRuleContext parent, int invokingState)
				: base(parent, invokingState)
			{
			}
			public override int RuleIndex { get { return RULE_templateHereDoc; } }
			public override void EnterRule(IParseTreeListener listener)
			{
				IPhpCommentsRemoverParserListener typedListener = listener as IPhpCommentsRemoverParserListener;
				if (typedListener != null) typedListener.EnterTemplateHereDoc(this);
			}
			public override void ExitRule(IParseTreeListener listener)
			{
				IPhpCommentsRemoverParserListener typedListener = listener as IPhpCommentsRemoverParserListener;
				if (typedListener != null) typedListener.ExitTemplateHereDoc(this);
			}
			public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor)
			{
				IPhpCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IPhpCommentsRemoverParserVisitor<TResult>;
				if (typedVisitor != null) return typedVisitor.VisitTemplateHereDoc(this);
				else return visitor.VisitChildren(this);
			}
		}

		[RuleVersion(0)]
		public TemplateHereDocContext templateHereDoc() {
			TemplateHereDocContext _localctx = new TemplateHereDocContext(Context, State);
			EnterRule(_localctx, 8, RULE_templateHereDoc);
			int _la;
			try {
				EnterOuterAlt(_localctx, 1);
				{
				State = 78; _localctx._HEREDOC_START = Match(HEREDOC_START);
				ProcessNotAComment(_localctx._HEREDOC_START != null ? _localctx._HEREDOC_START.Text : null);
				State = 83;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
				while (_la==HEREDOC_CURLY_DOLLAR || _la==HEREDOC_REST) {
					{
					{
					State = 80; hereDocsBody();
					}
					}
					State = 85;
					ErrorHandler.Sync(this);
					_la = _input.La(1);
				}
				State = 86; _localctx._HEREDOC_END = Match(HEREDOC_END);
				ProcessNotAComment(_localctx._HEREDOC_END != null ? _localctx._HEREDOC_END.Text : null);
				}
			}
			catch (RecognitionException re) {
				_localctx.exception = re;
				ErrorHandler.ReportError(this, re);
				ErrorHandler.Recover(this, re);
			}
			finally {
				ExitRule();
			}
			return _localctx;
		}

		public class HereDocsBodyContext : ParserRuleContext {
			public IToken _HEREDOC_REST;
			public IToken _HEREDOC_CURLY_DOLLAR;
			public IToken _CURLY_END;
			public ITerminalNode HEREDOC_REST() { return GetToken(PhpCommentsRemoverParser.HEREDOC_REST, 0); }
			public ITerminalNode HEREDOC_CURLY_DOLLAR() { return GetToken(PhpCommentsRemoverParser.HEREDOC_CURLY_DOLLAR, 0); }
			public ITerminalNode CURLY_END() { return GetToken(PhpCommentsRemoverParser.CURLY_END, 0); }
			public TemplatePHPContext[] templatePHP() {
				return GetRuleContexts<TemplatePHPContext>();
			}
			public TemplatePHPContext templatePHP(int i) {
				return GetRuleContext<TemplatePHPContext>(i);
			}
			public HereDocsBodyContext(ParserRuleContext parent, int invokingState)
				: base(parent, invokingState)
			{
			}
			public override int RuleIndex { get { return RULE_hereDocsBody; } }
			public override void EnterRule(IParseTreeListener listener)
			{
				IPhpCommentsRemoverParserListener typedListener = listener as IPhpCommentsRemoverParserListener;
				if (typedListener != null) typedListener.EnterHereDocsBody(this);
			}
			public override void ExitRule(IParseTreeListener listener)
			{
				IPhpCommentsRemoverParserListener typedListener = listener as IPhpCommentsRemoverParserListener;
				if (typedListener != null) typedListener.ExitHereDocsBody(this);
			}
			public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor)
			{
				IPhpCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IPhpCommentsRemoverParserVisitor<TResult>;
				if (typedVisitor != null) return typedVisitor.VisitHereDocsBody(this);
				else return visitor.VisitChildren(this);
			}
		}

		[RuleVersion(0)]
		public HereDocsBodyContext hereDocsBody() {
			HereDocsBodyContext _localctx = new HereDocsBodyContext(Context, State);
			EnterRule(_localctx, 10, RULE_hereDocsBody);
			int _la;
			try {
				State = 101;
				ErrorHandler.Sync(this);
				switch (_input.La(1)) {
				case HEREDOC_REST:
					EnterOuterAlt(_localctx, 1);
					{
					State = 89; _localctx._HEREDOC_REST = Match(HEREDOC_REST);
					ProcessNotAComment(_localctx._HEREDOC_REST != null ? _localctx._HEREDOC_REST.Text : null);
					}
					break;
				case HEREDOC_CURLY_DOLLAR:
					EnterOuterAlt(_localctx, 2);
					{
					State = 91; _localctx._HEREDOC_CURLY_DOLLAR = Match(HEREDOC_CURLY_DOLLAR);
					ProcessNotAComment(_localctx._HEREDOC_CURLY_DOLLAR != null ? _localctx._HEREDOC_CURLY_DOLLAR.Text : null);
					State = 96;
					ErrorHandler.Sync(this);
					_la = _input.La(1);
					while ((((_la) & ~0x3f) == 0 && ((1L << _la) & ((1L << PHP_END) | (1L << ML_COMMENT) | (1L << SL_COMMENT) | (1L << SHELL_STYLE_COMMENT) | (1L << BACK_QUOTE_STRING) | (1L << SINGLE_QUOTE_STRING) | (1L << DOUBLE_QUOTE) | (1L << NOWDOC_START) | (1L << HEREDOC_START) | (1L << PHP_REST))) != 0)) {
						{
						{
						State = 93; templatePHP();
						}
						}
						State = 98;
						ErrorHandler.Sync(this);
						_la = _input.La(1);
					}
					State = 99; _localctx._CURLY_END = Match(CURLY_END);
					ProcessNotAComment(_localctx._CURLY_END != null ? _localctx._CURLY_END.Text : null);
					}
					break;
				default:
					throw new NoViableAltException(this);
				}
			}
			catch (RecognitionException re) {
				_localctx.exception = re;
				ErrorHandler.ReportError(this, re);
				ErrorHandler.Recover(this, re);
			}
			finally {
				ExitRule();
			}
			return _localctx;
		}

		public class TemplateNowDocContext : ParserRuleContext {
			public IToken _NOWDOC_START;
			public IToken _NOWDOC_END;
			public ITerminalNode NOWDOC_START() { return GetToken(PhpCommentsRemoverParser.NOWDOC_START, 0); }
			public ITerminalNode NOWDOC_END() { return GetToken(PhpCommentsRemoverParser.NOWDOC_END, 0); }
			public NowdocsRestContext[] nowdocsRest() {
				return GetRuleContexts<NowdocsRestContext>();
			}
			public NowdocsRestContext nowdocsRest(int i) {
				return GetRuleContext<NowdocsRestContext>(i);
			}
			public TemplateNowDocContext(ParserRuleContext parent, int invokingState)
				: base(parent, invokingState)
			{
			}
			public override int RuleIndex { get { return RULE_templateNowDoc; } }
			public override void EnterRule(IParseTreeListener listener)
			{
				IPhpCommentsRemoverParserListener typedListener = listener as IPhpCommentsRemoverParserListener;
				if (typedListener != null) typedListener.EnterTemplateNowDoc(this);
			}
			public override void ExitRule(IParseTreeListener listener)
			{
				IPhpCommentsRemoverParserListener typedListener = listener as IPhpCommentsRemoverParserListener;
				if (typedListener != null) typedListener.ExitTemplateNowDoc(this);
			}
			public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor)
			{
				IPhpCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IPhpCommentsRemoverParserVisitor<TResult>;
				if (typedVisitor != null) return typedVisitor.VisitTemplateNowDoc(this);
				else return visitor.VisitChildren(this);
			}
		}

		[RuleVersion(0)]
		public TemplateNowDocContext templateNowDoc() {
			TemplateNowDocContext _localctx = new TemplateNowDocContext(Context, State);
			EnterRule(_localctx, 12, RULE_templateNowDoc);
			int _la;
			try {
				EnterOuterAlt(_localctx, 1);
				{
				State = 103; _localctx._NOWDOC_START = Match(NOWDOC_START);
				ProcessNotAComment(_localctx._NOWDOC_START != null ? _localctx._NOWDOC_START.Text : null);
				State = 108;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
				while (_la==NOWDOC_REST) {
					{
					{
					State = 105; nowdocsRest();
					}
					}
					State = 110;
					ErrorHandler.Sync(this);
					_la = _input.La(1);
				}
				State = 111; _localctx._NOWDOC_END = Match(NOWDOC_END);
				ProcessNotAComment(_localctx._NOWDOC_END != null ? _localctx._NOWDOC_END.Text : null);
				}
			}
			catch (RecognitionException re) {
				_localctx.exception = re;
				ErrorHandler.ReportError(this, re);
				ErrorHandler.Recover(this, re);
			}
			finally {
				ExitRule();
			}
			return _localctx;
		}

		public class NowdocsRestContext : ParserRuleContext {
			public IToken _NOWDOC_REST;
			public ITerminalNode NOWDOC_REST() { return GetToken(PhpCommentsRemoverParser.NOWDOC_REST, 0); }
			public NowdocsRestContext(ParserRuleContext parent, int invokingState)
				: base(parent, invokingState)
			{
			}
			public override int RuleIndex { get { return RULE_nowdocsRest; } }
			public override void EnterRule(IParseTreeListener listener)
			{
				IPhpCommentsRemoverParserListener typedListener = listener as IPhpCommentsRemoverParserListener;
				if (typedListener != null) typedListener.EnterNowdocsRest(this);
			}
			public override void ExitRule(IParseTreeListener listener)
			{
				IPhpCommentsRemoverParserListener typedListener = listener as IPhpCommentsRemoverParserListener;
				if (typedListener != null) typedListener.ExitNowdocsRest(this);
			}
			public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor)
			{
				IPhpCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IPhpCommentsRemoverParserVisitor<TResult>;
				if (typedVisitor != null) return typedVisitor.VisitNowdocsRest(this);
				else return visitor.VisitChildren(this);
			}
		}

		[RuleVersion(0)]
		public NowdocsRestContext nowdocsRest() {
			NowdocsRestContext _localctx = new NowdocsRestContext(Context, State);
			EnterRule(_localctx, 14, RULE_nowdocsRest);
			try {
				EnterOuterAlt(_localctx, 1);
				{
				State = 114; _localctx._NOWDOC_REST = Match(NOWDOC_REST);
				ProcessNotAComment(_localctx._NOWDOC_REST != null ? _localctx._NOWDOC_REST.Text : null);
				}
			}
			catch (RecognitionException re) {
				_localctx.exception = re;
				ErrorHandler.ReportError(this, re);
				ErrorHandler.Recover(this, re);
			}
			finally {
				ExitRule();
			}
			return _localctx;
		}
	}
}
