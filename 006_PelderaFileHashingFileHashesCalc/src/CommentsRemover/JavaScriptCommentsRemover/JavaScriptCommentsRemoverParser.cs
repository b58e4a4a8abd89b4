using System;
using System.Linq;
using System.Text;
using System.CodeDom.Compiler;
using Antlr4.Runtime;
using Antlr4.Runtime.Atn;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;
using DFA = Antlr4.Runtime.Dfa.DFA;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.JavaScriptCommentsRemover
{
[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
[System.CLSCompliant(false)]
public class JavaScriptCommentsRemoverParser : Parser {
 public StringBuilder newContext = new StringBuilder();

	public static readonly string[] ruleNames = {
		"compilationUnit", "templateStringLiteral", "templateStringAtom", "html",
		"htmlREST", "htmlBrackets", "commentsInsideBrackets"
	};

	private static readonly string[] _LiteralNames = {
		null, null, null, null, null, null, null, null, null, null, null, "'${'",
		null, null, null, null, null, null, "'}'"
	};
	private static readonly string[] _SymbolicNames = {
		null, "PLACEHOLDER_END", "STRING_LITERAL", "SL_COMMENT", "ML_COMMENT",
		"REG_EXPR", "IDENTIFIER", "BACKTICK", "HTML_START", "REST", "BACKTICKINSIDE",
		"PLACEHOLDER_START", "TEMPLATE_LITERAL_ATOM", "HTML_START_TAG", "HTML_END_TAG",
		"HTML_BRACKETS_START", "HTML_REST", "HTML_HTMLBRACKETS_START", "HTML_HTMLBRACKETS_END",
		"HTML_HTMLBRACKETS_SL_COMMENT", "HTML_HTMLBRACKETS_ML_COMMENT", "HTML_HTMLBRACKETS_REST"
	};
	public static readonly IVocabulary DefaultVocabulary = new Vocabulary(_LiteralNames, _SymbolicNames);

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

	[Obsolete("Use IRecognizer.Vocabulary instead.")]
	public override string[] TokenNames {
		get {
			return tokenNames;
		}
	}

	[NotNull]
	public override IVocabulary Vocabulary {
		get {
			return DefaultVocabulary;
		}
	}

	public override string GrammarFileName { get { return "JavaScriptCommentsRemoverParser.g4"; } }

	public override string[] RuleNames { get { return ruleNames; } }

	public override string SerializedAtn { get { return _serializedATN; } }

	public const int
		EOF=-1;
	public const int
		PLACEHOLDER_END=1, STRING_LITERAL=2, SL_COMMENT=3, ML_COMMENT=4, REG_EXPR=5,
		IDENTIFIER=6, BACKTICK=7, HTML_START=8, REST=9, BACKTICKINSIDE=10, PLACEHOLDER_START=11,
		TEMPLATE_LITERAL_ATOM=12, HTML_START_TAG=13, HTML_END_TAG=14, HTML_BRACKETS_START=15,
		HTML_REST=16, HTML_HTMLBRACKETS_START=17, HTML_HTMLBRACKETS_END=18, HTML_HTMLBRACKETS_SL_COMMENT=19,
		HTML_HTMLBRACKETS_ML_COMMENT=20, HTML_HTMLBRACKETS_REST=21;
	public const int
		RULE_compilationUnit = 0, RULE_templateStringLiteral = 1, RULE_templateStringAtom = 2,
		RULE_html = 3, RULE_htmlREST = 4, RULE_htmlBrackets = 5, RULE_commentsInsideBrackets = 6;

	public static readonly string _serializedATN = "\x3\xAF6F\x8320\x479D\xB75C\x4880\x1605\x191C\xAB37\x3\x17x\x4\x2\t\x2"+
		"\x4\x3\t\x3\x4\x4\t\x4\x4\x5\t\x5\x4\x6\t\x6\x4\a\t\a\x4\b\t\b\x3\x2\x3"+
		"\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2"+
		"\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\a\x2#\n\x2\f\x2\xE\x2&\v\x2\x3\x3\x3\x3"+
		"\x3\x3\a\x3+\n\x3\f\x3\xE\x3.\v\x3\x3\x3\x3\x3\x3\x3\x3\x4\x3\x4\x3\x4"+
		"\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x5\x4;\n\x4\x3\x5\x3\x5\x3\x5\a\x5@\n\x5"+
		"\f\x5\xE\x5\x43\v\x5\x3\x5\x3\x5\x3\x5\x3\x5\x3\x5\a\x5J\n\x5\f\x5\xE"+
		"\x5M\v\x5\x3\x5\x3\x5\x5\x5Q\n\x5\x3\x6\x3\x6\x3\x6\x3\x6\x5\x6W\n\x6"+
		"\x3\a\x3\a\x3\a\a\a\\\n\a\f\a\xE\a_\v\a\x3\a\x3\a\x3\a\x3\a\x3\a\a\a\x66"+
		"\n\a\f\a\xE\ai\v\a\x3\a\x3\a\x5\am\n\a\x3\b\x3\b\x3\b\x3\b\x3\b\x3\b\x3"+
		"\b\x5\bv\n\b\x3\b\x2\x2\x2\t\x2\x2\x4\x2\x6\x2\b\x2\n\x2\f\x2\xE\x2\x2"+
		"\x2\x85\x2$\x3\x2\x2\x2\x4\'\x3\x2\x2\x2\x6:\x3\x2\x2\x2\bP\x3\x2\x2\x2"+
		"\nV\x3\x2\x2\x2\fl\x3\x2\x2\x2\xEu\x3\x2\x2\x2\x10\x11\a\x4\x2\x2\x11"+
		"#\b\x2\x1\x2\x12\x13\a\x5\x2\x2\x13#\b\x2\x1\x2\x14\x15\a\x6\x2\x2\x15"+
		"#\b\x2\x1\x2\x16\x17\a\b\x2\x2\x17#\b\x2\x1\x2\x18\x19\a\a\x2\x2\x19#"+
		"\b\x2\x1\x2\x1A\x1B\a\v\x2\x2\x1B#\b\x2\x1\x2\x1C\x1D\x5\x4\x3\x2\x1D"+
		"\x1E\b\x2\x1\x2\x1E#\x3\x2\x2\x2\x1F \x5\b\x5\x2 !\b\x2\x1\x2!#\x3\x2"+
		"\x2\x2\"\x10\x3\x2\x2\x2\"\x12\x3\x2\x2\x2\"\x14\x3\x2\x2\x2\"\x16\x3"+
		"\x2\x2\x2\"\x18\x3\x2\x2\x2\"\x1A\x3\x2\x2\x2\"\x1C\x3\x2\x2\x2\"\x1F"+
		"\x3\x2\x2\x2#&\x3\x2\x2\x2$\"\x3\x2\x2\x2$%\x3\x2\x2\x2%\x3\x3\x2\x2\x2"+
		"&$\x3\x2\x2\x2\'(\a\t\x2\x2(,\b\x3\x1\x2)+\x5\x6\x4\x2*)\x3\x2\x2\x2+"+
		".\x3\x2\x2\x2,*\x3\x2\x2\x2,-\x3\x2\x2\x2-/\x3\x2\x2\x2.,\x3\x2\x2\x2"+
		"/\x30\a\f\x2\x2\x30\x31\b\x3\x1\x2\x31\x5\x3\x2\x2\x2\x32\x33\a\xE\x2"+
		"\x2\x33;\b\x4\x1\x2\x34\x35\a\r\x2\x2\x35\x36\b\x4\x1\x2\x36\x37\x5\x2"+
		"\x2\x2\x37\x38\a\x3\x2\x2\x38\x39\b\x4\x1\x2\x39;\x3\x2\x2\x2:\x32\x3"+
		"\x2\x2\x2:\x34\x3\x2\x2\x2;\a\x3\x2\x2\x2<=\a\n\x2\x2=\x41\b\x5\x1\x2"+
		">@\x5\n\x6\x2?>\x3\x2\x2\x2@\x43\x3\x2\x2\x2\x41?\x3\x2\x2\x2\x41\x42"+
		"\x3\x2\x2\x2\x42\x44\x3\x2\x2\x2\x43\x41\x3\x2\x2\x2\x44\x45\a\x10\x2"+
		"\x2\x45Q\b\x5\x1\x2\x46G\a\xF\x2\x2GK\b\x5\x1\x2HJ\x5\n\x6\x2IH\x3\x2"+
		"\x2\x2JM\x3\x2\x2\x2KI\x3\x2\x2\x2KL\x3\x2\x2\x2LN\x3\x2\x2\x2MK\x3\x2"+
		"\x2\x2NO\a\x10\x2\x2OQ\b\x5\x1\x2P<\x3\x2\x2\x2P\x46\x3\x2\x2\x2Q\t\x3"+
		"\x2\x2\x2RW\x5\f\a\x2SW\x5\b\x5\x2TU\a\x12\x2\x2UW\b\x6\x1\x2VR\x3\x2"+
		"\x2\x2VS\x3\x2\x2\x2VT\x3\x2\x2\x2W\v\x3\x2\x2\x2XY\a\x11\x2\x2Y]\b\a"+
		"\x1\x2Z\\\x5\xE\b\x2[Z\x3\x2\x2\x2\\_\x3\x2\x2\x2][\x3\x2\x2\x2]^\x3\x2"+
		"\x2\x2^`\x3\x2\x2\x2_]\x3\x2\x2\x2`\x61\a\x14\x2\x2\x61m\b\a\x1\x2\x62"+
		"\x63\a\x13\x2\x2\x63g\b\a\x1\x2\x64\x66\x5\xE\b\x2\x65\x64\x3\x2\x2\x2"+
		"\x66i\x3\x2\x2\x2g\x65\x3\x2\x2\x2gh\x3\x2\x2\x2hj\x3\x2\x2\x2ig\x3\x2"+
		"\x2\x2jk\a\x14\x2\x2km\b\a\x1\x2lX\x3\x2\x2\x2l\x62\x3\x2\x2\x2m\r\x3"+
		"\x2\x2\x2no\a\x15\x2\x2ov\b\b\x1\x2pq\a\x16\x2\x2qv\b\b\x1\x2rs\a\x17"+
		"\x2\x2sv\b\b\x1\x2tv\x5\f\a\x2un\x3\x2\x2\x2up\x3\x2\x2\x2ur\x3\x2\x2"+
		"\x2ut\x3\x2\x2\x2v\xF\x3\x2\x2\x2\xE\"$,:\x41KPV]glu";

	public static readonly ATN _ATN =
		new ATNDeserializer().Deserialize(_serializedATN.ToCharArray());

    public JavaScriptCommentsRemoverParser(ITokenStream input) : base(input) {
		_interp = new ParserATNSimulator(this,_ATN);
	}

    private void ReplaceWithEmpty(string text)
    {
            text.Split(new[] { "\r\n", "\n", "\\\r\n", "\\\n" }, StringSplitOptions.None).Select(line => string.Empty)
                .Aggregate(newContext,
                    (sb, line) => sb.Append(line).Append(Environment.NewLine));
            newContext.Length -= Environment.NewLine.Length;
        
    }

    private void ProcessNotAComment(string text) => newContext.Append(text);

    private void ProcessComment(string text) => ReplaceWithEmpty(text);


    [RuleVersion(0)]
	public CompilationUnitContext compilationUnit() {
		CompilationUnitContext _localctx = new CompilationUnitContext(_ctx, State);
		EnterRule(_localctx, 0, RULE_compilationUnit);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 34;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			while ((((_la) & ~0x3f) == 0 && ((1L << _la) & ((1L << STRING_LITERAL) | (1L << SL_COMMENT) | (1L << ML_COMMENT) | (1L << REG_EXPR) | (1L << IDENTIFIER) | (1L << BACKTICK) | (1L << HTML_START) | (1L << REST) | (1L << HTML_START_TAG))) != 0)) {
				{
				State = 32;
				ErrorHandler.Sync(this);
				switch (_input.La(1)) {
				case STRING_LITERAL:
					{
					State = 14;
					_localctx._STRING_LITERAL = Match(STRING_LITERAL);

					   ProcessNotAComment((_localctx._STRING_LITERAL!=null?_localctx._STRING_LITERAL.Text:null));
					}
					break;
				case SL_COMMENT:
					{
					State = 16;
					_localctx._SL_COMMENT = Match(SL_COMMENT);

					   ProcessComment((_localctx._SL_COMMENT!=null?_localctx._SL_COMMENT.Text:null));
					}
					break;
				case ML_COMMENT:
					{
					State = 18;
					_localctx._ML_COMMENT = Match(ML_COMMENT);

					   ProcessComment((_localctx._ML_COMMENT!=null?_localctx._ML_COMMENT.Text:null));
					}
					break;
				case IDENTIFIER:
					{
					State = 20;
					_localctx._IDENTIFIER = Match(IDENTIFIER);

					   ProcessNotAComment((_localctx._IDENTIFIER!=null?_localctx._IDENTIFIER.Text:null));
					}
					break;
				case REG_EXPR:
					{
					State = 22;
					_localctx._REG_EXPR = Match(REG_EXPR);

					   ProcessNotAComment((_localctx._REG_EXPR!=null?_localctx._REG_EXPR.Text:null));
					}
					break;
				case REST:
					{
					State = 24;
					_localctx._REST = Match(REST);

					   ProcessNotAComment((_localctx._REST!=null?_localctx._REST.Text:null));
					}
					break;
				case BACKTICK:
					{
					State = 26;
					templateStringLiteral();
					}
					break;
				case HTML_START:
				case HTML_START_TAG:
					{
					{
					State = 29;
					html();
					}
					}
					break;
				default:
					throw new NoViableAltException(this);
				}
				}
				State = 36;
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

	[RuleVersion(0)]
	public TemplateStringLiteralContext templateStringLiteral() {
		TemplateStringLiteralContext _localctx = new TemplateStringLiteralContext(_ctx, State);
		EnterRule(_localctx, 2, RULE_templateStringLiteral);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 37;
			_localctx.b1 = Match(BACKTICK);

			   ProcessNotAComment((_localctx.b1!=null?_localctx.b1.Text:null));
			State = 42;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			while (_la==PLACEHOLDER_START || _la==TEMPLATE_LITERAL_ATOM) {
				{
				{
				State = 39;
				templateStringAtom();
				}
				}
				State = 44;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
			}
			State = 45;
			_localctx.b2 = Match(BACKTICKINSIDE);

			   ProcessNotAComment((_localctx.b2!=null?_localctx.b2.Text:null));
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

	[RuleVersion(0)]
	public TemplateStringAtomContext templateStringAtom() {
		TemplateStringAtomContext _localctx = new TemplateStringAtomContext(_ctx, State);
		EnterRule(_localctx, 4, RULE_templateStringAtom);
		try {
			State = 56;
			ErrorHandler.Sync(this);
			switch (_input.La(1)) {
			case TEMPLATE_LITERAL_ATOM:
				EnterOuterAlt(_localctx, 1);
				{
				State = 48;
				_localctx._TEMPLATE_LITERAL_ATOM = Match(TEMPLATE_LITERAL_ATOM);

				   ProcessNotAComment((_localctx._TEMPLATE_LITERAL_ATOM!=null?_localctx._TEMPLATE_LITERAL_ATOM.Text:null));
				}
				break;
			case PLACEHOLDER_START:
				EnterOuterAlt(_localctx, 2);
				{
				State = 50;
				_localctx._PLACEHOLDER_START = Match(PLACEHOLDER_START);

				   ProcessNotAComment((_localctx._PLACEHOLDER_START!=null?_localctx._PLACEHOLDER_START.Text:null));
				State = 52;
				compilationUnit();
				State = 53;
				_localctx._PLACEHOLDER_END = Match(PLACEHOLDER_END);

				   ProcessNotAComment((_localctx._PLACEHOLDER_END!=null?_localctx._PLACEHOLDER_END.Text:null));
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

	[RuleVersion(0)]
	public HtmlContext html() {
		HtmlContext _localctx = new HtmlContext(_ctx, State);
		EnterRule(_localctx, 6, RULE_html);
		int _la;
		try {
			State = 78;
			ErrorHandler.Sync(this);
			switch (_input.La(1)) {
			case HTML_START:
				EnterOuterAlt(_localctx, 1);
				{
				State = 58;
				_localctx.h1 = Match(HTML_START);

				   ProcessNotAComment((_localctx.h1!=null?_localctx.h1.Text:null));
				State = 63;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
				while ((((_la) & ~0x3f) == 0 && ((1L << _la) & ((1L << HTML_START) | (1L << HTML_START_TAG) | (1L << HTML_BRACKETS_START) | (1L << HTML_REST) | (1L << HTML_HTMLBRACKETS_START))) != 0)) {
					{
					{
					State = 60;
					htmlREST();
					}
					}
					State = 65;
					ErrorHandler.Sync(this);
					_la = _input.La(1);
				}
				State = 66;
				_localctx.h3 = Match(HTML_END_TAG);

				   ProcessNotAComment((_localctx.h3!=null?_localctx.h3.Text:null));
				}
				break;
			case HTML_START_TAG:
				EnterOuterAlt(_localctx, 2);
				{
				State = 68;
				_localctx.h1 = Match(HTML_START_TAG);

				   ProcessNotAComment((_localctx.h1!=null?_localctx.h1.Text:null));
				State = 73;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
				while ((((_la) & ~0x3f) == 0 && ((1L << _la) & ((1L << HTML_START) | (1L << HTML_START_TAG) | (1L << HTML_BRACKETS_START) | (1L << HTML_REST) | (1L << HTML_HTMLBRACKETS_START))) != 0)) {
					{
					{
					State = 70;
					htmlREST();
					}
					}
					State = 75;
					ErrorHandler.Sync(this);
					_la = _input.La(1);
				}
				State = 76;
				_localctx.h3 = Match(HTML_END_TAG);

				   ProcessNotAComment((_localctx.h3!=null?_localctx.h3.Text:null));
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

	[RuleVersion(0)]
	public HtmlRESTContext htmlREST() {
		HtmlRESTContext _localctx = new HtmlRESTContext(_ctx, State);
		EnterRule(_localctx, 8, RULE_htmlREST);
		try {
			State = 84;
			ErrorHandler.Sync(this);
			switch (_input.La(1)) {
			case HTML_BRACKETS_START:
			case HTML_HTMLBRACKETS_START:
				EnterOuterAlt(_localctx, 1);
				{
				State = 80;
				htmlBrackets();
				}
				break;
			case HTML_START:
			case HTML_START_TAG:
				EnterOuterAlt(_localctx, 2);
				{
				State = 81;
				html();
				}
				break;
			case HTML_REST:
				EnterOuterAlt(_localctx, 3);
				{
				State = 82;
				_localctx._HTML_REST = Match(HTML_REST);

				   ProcessNotAComment((_localctx._HTML_REST!=null?_localctx._HTML_REST.Text:null));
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

	[RuleVersion(0)]
	public HtmlBracketsContext htmlBrackets() {
		HtmlBracketsContext _localctx = new HtmlBracketsContext(_ctx, State);
		EnterRule(_localctx, 10, RULE_htmlBrackets);
		int _la;
		try {
			State = 106;
			ErrorHandler.Sync(this);
			switch (_input.La(1)) {
			case HTML_BRACKETS_START:
				EnterOuterAlt(_localctx, 1);
				{
				State = 86;
				_localctx.h1 = Match(HTML_BRACKETS_START);

				   ProcessNotAComment((_localctx.h1!=null?_localctx.h1.Text:null));
				State = 91;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
				while ((((_la) & ~0x3f) == 0 && ((1L << _la) & ((1L << HTML_HTMLBRACKETS_SL_COMMENT) | (1L << HTML_HTMLBRACKETS_ML_COMMENT) | (1L << HTML_HTMLBRACKETS_REST) | (1L << HTML_BRACKETS_START) | (1L << HTML_HTMLBRACKETS_START))) != 0)) {
					{
					{
					State = 88;
					commentsInsideBrackets();
					}
					}
					State = 93;
					ErrorHandler.Sync(this);
					_la = _input.La(1);
				}
				State = 94;
				_localctx.h3 = Match(HTML_HTMLBRACKETS_END);

				   ProcessNotAComment((_localctx.h3!=null?_localctx.h3.Text:null));
				}
				break;
			case HTML_HTMLBRACKETS_START:
				EnterOuterAlt(_localctx, 2);
				{
				State = 96;
				_localctx.h1 = Match(HTML_HTMLBRACKETS_START);

				   ProcessNotAComment((_localctx.h1!=null?_localctx.h1.Text:null));
				State = 101;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
				while ((((_la) & ~0x3f) == 0 && ((1L << _la) & ((1L << HTML_HTMLBRACKETS_SL_COMMENT) | (1L << HTML_HTMLBRACKETS_ML_COMMENT) | (1L << HTML_HTMLBRACKETS_REST) | (1L << HTML_BRACKETS_START) | (1L << HTML_HTMLBRACKETS_START))) != 0)) {
					{
					{
					State = 98;
					commentsInsideBrackets();
					}
					}
					State = 103;
					ErrorHandler.Sync(this);
					_la = _input.La(1);
				}
				State = 104;
				_localctx.h3 = Match(HTML_HTMLBRACKETS_END);

				   ProcessNotAComment((_localctx.h3!=null?_localctx.h3.Text:null));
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

	[RuleVersion(0)]
	public CommentsInsideBracketsContext commentsInsideBrackets() {
		CommentsInsideBracketsContext _localctx = new CommentsInsideBracketsContext(_ctx, State);
		EnterRule(_localctx, 12, RULE_commentsInsideBrackets);
		try {
			State = 115;
			ErrorHandler.Sync(this);
			switch (_input.La(1)) {
			case HTML_HTMLBRACKETS_SL_COMMENT:
				EnterOuterAlt(_localctx, 1);
				{
				State = 108;
				_localctx._HTML_HTMLBRACKETS_SL_COMMENT = Match(HTML_HTMLBRACKETS_SL_COMMENT);

				   ProcessComment((_localctx._HTML_HTMLBRACKETS_SL_COMMENT!=null?_localctx._HTML_HTMLBRACKETS_SL_COMMENT.Text:null));
				}
				break;
			case HTML_HTMLBRACKETS_ML_COMMENT:
				EnterOuterAlt(_localctx, 2);
				{
				State = 110;
				_localctx._HTML_HTMLBRACKETS_ML_COMMENT = Match(HTML_HTMLBRACKETS_ML_COMMENT);

				   ProcessComment((_localctx._HTML_HTMLBRACKETS_ML_COMMENT!=null?_localctx._HTML_HTMLBRACKETS_ML_COMMENT.Text:null));
				}
				break;
			case HTML_HTMLBRACKETS_REST:
				EnterOuterAlt(_localctx, 3);
				{
				State = 112;
				_localctx._HTML_HTMLBRACKETS_REST = Match(HTML_HTMLBRACKETS_REST);

				   ProcessNotAComment((_localctx._HTML_HTMLBRACKETS_REST!=null?_localctx._HTML_HTMLBRACKETS_REST.Text:null));
				}
				break;
			case HTML_BRACKETS_START:
			case HTML_HTMLBRACKETS_START:
				EnterOuterAlt(_localctx, 4);
				{
				State = 114;
				htmlBrackets();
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

	public class CompilationUnitContext : ParserRuleContext {
		public IToken _STRING_LITERAL;
		public IToken _SL_COMMENT;
		public IToken _ML_COMMENT;
		public IToken _IDENTIFIER;
		public IToken _REG_EXPR;
		public IToken _REST;
		public ITerminalNode[] STRING_LITERAL() { return GetTokens(JavaScriptCommentsRemoverParser.STRING_LITERAL); }
		public ITerminalNode STRING_LITERAL(int i) {
			return GetToken(JavaScriptCommentsRemoverParser.STRING_LITERAL, i);
		}
		public ITerminalNode[] SL_COMMENT() { return GetTokens(JavaScriptCommentsRemoverParser.SL_COMMENT); }
		public ITerminalNode SL_COMMENT(int i) {
			return GetToken(JavaScriptCommentsRemoverParser.SL_COMMENT, i);
		}
		public ITerminalNode[] ML_COMMENT() { return GetTokens(JavaScriptCommentsRemoverParser.ML_COMMENT); }
		public ITerminalNode ML_COMMENT(int i) {
			return GetToken(JavaScriptCommentsRemoverParser.ML_COMMENT, i);
		}
		public ITerminalNode[] IDENTIFIER() { return GetTokens(JavaScriptCommentsRemoverParser.IDENTIFIER); }
		public ITerminalNode IDENTIFIER(int i) {
			return GetToken(JavaScriptCommentsRemoverParser.IDENTIFIER, i);
		}
		public ITerminalNode[] REG_EXPR() { return GetTokens(JavaScriptCommentsRemoverParser.REG_EXPR); }
		public ITerminalNode REG_EXPR(int i) {
			return GetToken(JavaScriptCommentsRemoverParser.REG_EXPR, i);
		}
		public ITerminalNode[] REST() { return GetTokens(JavaScriptCommentsRemoverParser.REST); }
		public ITerminalNode REST(int i) {
			return GetToken(JavaScriptCommentsRemoverParser.REST, i);
		}
		public TemplateStringLiteralContext[] templateStringLiteral() {
			return GetRuleContexts<TemplateStringLiteralContext>();
		}
		public TemplateStringLiteralContext templateStringLiteral(int i) {
			return GetRuleContext<TemplateStringLiteralContext>(i);
		}
		public HtmlContext[] html() {
			return GetRuleContexts<HtmlContext>();
		}
		public HtmlContext html(int i) {
			return GetRuleContext<HtmlContext>(i);
		}
		public CompilationUnitContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_compilationUnit; } }
		public override void EnterRule(IParseTreeListener listener) {
			IJavaScriptCommentsRemoverParserListener typedListener = listener as IJavaScriptCommentsRemoverParserListener;
			if (typedListener != null) typedListener.EnterCompilationUnit(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IJavaScriptCommentsRemoverParserListener typedListener = listener as IJavaScriptCommentsRemoverParserListener;
			if (typedListener != null) typedListener.ExitCompilationUnit(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IJavaScriptCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IJavaScriptCommentsRemoverParserVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitCompilationUnit(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class TemplateStringLiteralContext : ParserRuleContext {
		public IToken b1;
		public IToken b2;
		public ITerminalNode BACKTICK() { return GetToken(JavaScriptCommentsRemoverParser.BACKTICK, 0); }
		public ITerminalNode BACKTICKINSIDE() { return GetToken(JavaScriptCommentsRemoverParser.BACKTICKINSIDE, 0); }
		public TemplateStringAtomContext[] templateStringAtom() {
			return GetRuleContexts<TemplateStringAtomContext>();
		}
		public TemplateStringAtomContext templateStringAtom(int i) {
			return GetRuleContext<TemplateStringAtomContext>(i);
		}
		public TemplateStringLiteralContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_templateStringLiteral; } }
		public override void EnterRule(IParseTreeListener listener) {
			IJavaScriptCommentsRemoverParserListener typedListener = listener as IJavaScriptCommentsRemoverParserListener;
			if (typedListener != null) typedListener.EnterTemplateStringLiteral(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IJavaScriptCommentsRemoverParserListener typedListener = listener as IJavaScriptCommentsRemoverParserListener;
			if (typedListener != null) typedListener.ExitTemplateStringLiteral(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IJavaScriptCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IJavaScriptCommentsRemoverParserVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitTemplateStringLiteral(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class TemplateStringAtomContext : ParserRuleContext {
		public IToken _TEMPLATE_LITERAL_ATOM;
		public IToken _PLACEHOLDER_START;
		public IToken _PLACEHOLDER_END;
		public ITerminalNode TEMPLATE_LITERAL_ATOM() { return GetToken(JavaScriptCommentsRemoverParser.TEMPLATE_LITERAL_ATOM, 0); }
		public ITerminalNode PLACEHOLDER_START() { return GetToken(JavaScriptCommentsRemoverParser.PLACEHOLDER_START, 0); }
		public CompilationUnitContext compilationUnit() {
			return GetRuleContext<CompilationUnitContext>(0);
		}
		public ITerminalNode PLACEHOLDER_END() { return GetToken(JavaScriptCommentsRemoverParser.PLACEHOLDER_END, 0); }
		public TemplateStringAtomContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_templateStringAtom; } }
		public override void EnterRule(IParseTreeListener listener) {
			IJavaScriptCommentsRemoverParserListener typedListener = listener as IJavaScriptCommentsRemoverParserListener;
			if (typedListener != null) typedListener.EnterTemplateStringAtom(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IJavaScriptCommentsRemoverParserListener typedListener = listener as IJavaScriptCommentsRemoverParserListener;
			if (typedListener != null) typedListener.ExitTemplateStringAtom(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IJavaScriptCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IJavaScriptCommentsRemoverParserVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitTemplateStringAtom(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class HtmlContext : ParserRuleContext {
		public IToken h1;
		public IToken h3;
		public ITerminalNode HTML_START() { return GetToken(JavaScriptCommentsRemoverParser.HTML_START, 0); }
		public ITerminalNode HTML_END_TAG() { return GetToken(JavaScriptCommentsRemoverParser.HTML_END_TAG, 0); }
		public HtmlRESTContext[] htmlREST() {
			return GetRuleContexts<HtmlRESTContext>();
		}
		public HtmlRESTContext htmlREST(int i) {
			return GetRuleContext<HtmlRESTContext>(i);
		}
		public ITerminalNode HTML_START_TAG() { return GetToken(JavaScriptCommentsRemoverParser.HTML_START_TAG, 0); }
		public HtmlContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_html; } }
		public override void EnterRule(IParseTreeListener listener) {
			IJavaScriptCommentsRemoverParserListener typedListener = listener as IJavaScriptCommentsRemoverParserListener;
			if (typedListener != null) typedListener.EnterHtml(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IJavaScriptCommentsRemoverParserListener typedListener = listener as IJavaScriptCommentsRemoverParserListener;
			if (typedListener != null) typedListener.ExitHtml(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IJavaScriptCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IJavaScriptCommentsRemoverParserVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitHtml(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class HtmlRESTContext : ParserRuleContext {
		public IToken _HTML_REST;
		public HtmlBracketsContext htmlBrackets() {
			return GetRuleContext<HtmlBracketsContext>(0);
		}
		public HtmlContext html() {
			return GetRuleContext<HtmlContext>(0);
		}
		public ITerminalNode HTML_REST() { return GetToken(JavaScriptCommentsRemoverParser.HTML_REST, 0); }
		public HtmlRESTContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_htmlREST; } }
		public override void EnterRule(IParseTreeListener listener) {
			IJavaScriptCommentsRemoverParserListener typedListener = listener as IJavaScriptCommentsRemoverParserListener;
			if (typedListener != null) typedListener.EnterHtmlREST(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IJavaScriptCommentsRemoverParserListener typedListener = listener as IJavaScriptCommentsRemoverParserListener;
			if (typedListener != null) typedListener.ExitHtmlREST(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IJavaScriptCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IJavaScriptCommentsRemoverParserVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitHtmlREST(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class HtmlBracketsContext : ParserRuleContext {
		public IToken h1;
		public IToken h3;
		public ITerminalNode HTML_BRACKETS_START() { return GetToken(JavaScriptCommentsRemoverParser.HTML_BRACKETS_START, 0); }
		public ITerminalNode HTML_HTMLBRACKETS_END() { return GetToken(JavaScriptCommentsRemoverParser.HTML_HTMLBRACKETS_END, 0); }
		public CommentsInsideBracketsContext[] commentsInsideBrackets() {
			return GetRuleContexts<CommentsInsideBracketsContext>();
		}
		public CommentsInsideBracketsContext commentsInsideBrackets(int i) {
			return GetRuleContext<CommentsInsideBracketsContext>(i);
		}
		public ITerminalNode HTML_HTMLBRACKETS_START() { return GetToken(JavaScriptCommentsRemoverParser.HTML_HTMLBRACKETS_START, 0); }
		public HtmlBracketsContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_htmlBrackets; } }
		public override void EnterRule(IParseTreeListener listener) {
			IJavaScriptCommentsRemoverParserListener typedListener = listener as IJavaScriptCommentsRemoverParserListener;
			if (typedListener != null) typedListener.EnterHtmlBrackets(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IJavaScriptCommentsRemoverParserListener typedListener = listener as IJavaScriptCommentsRemoverParserListener;
			if (typedListener != null) typedListener.ExitHtmlBrackets(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IJavaScriptCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IJavaScriptCommentsRemoverParserVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitHtmlBrackets(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class CommentsInsideBracketsContext : ParserRuleContext {
		public IToken _HTML_HTMLBRACKETS_SL_COMMENT;
		public IToken _HTML_HTMLBRACKETS_ML_COMMENT;
		public IToken _HTML_HTMLBRACKETS_REST;
		public ITerminalNode HTML_HTMLBRACKETS_SL_COMMENT() { return GetToken(JavaScriptCommentsRemoverParser.HTML_HTMLBRACKETS_SL_COMMENT, 0); }
		public ITerminalNode HTML_HTMLBRACKETS_ML_COMMENT() { return GetToken(JavaScriptCommentsRemoverParser.HTML_HTMLBRACKETS_ML_COMMENT, 0); }
		public ITerminalNode HTML_HTMLBRACKETS_REST() { return GetToken(JavaScriptCommentsRemoverParser.HTML_HTMLBRACKETS_REST, 0); }
		public HtmlBracketsContext htmlBrackets() {
			return GetRuleContext<HtmlBracketsContext>(0);
		}
		public CommentsInsideBracketsContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_commentsInsideBrackets; } }
		public override void EnterRule(IParseTreeListener listener) {
			IJavaScriptCommentsRemoverParserListener typedListener = listener as IJavaScriptCommentsRemoverParserListener;
			if (typedListener != null) typedListener.EnterCommentsInsideBrackets(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IJavaScriptCommentsRemoverParserListener typedListener = listener as IJavaScriptCommentsRemoverParserListener;
			if (typedListener != null) typedListener.ExitCommentsInsideBrackets(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IJavaScriptCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IJavaScriptCommentsRemoverParserVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitCommentsInsideBrackets(this);
			else return visitor.VisitChildren(this);
		}
	}
}
}
