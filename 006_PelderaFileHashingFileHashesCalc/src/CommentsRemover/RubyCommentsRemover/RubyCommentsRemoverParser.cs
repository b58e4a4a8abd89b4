using System;
using System.Linq;
using System.Text;
using Antlr4.Runtime;
using Antlr4.Runtime.Atn;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;
using DFA = Antlr4.Runtime.Dfa.DFA;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.RubyCommentsRemover {
[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
[System.CLSCompliant(false)]
public class RubyCommentsRemoverParser : Parser {
	public const int
		SINGLE_QUOTE_LITERAL=1, NON_INTERPOLABLE_AND_REGEX_AND_COMMAND_PERCENT_LITERALS=2, 
		HEREDOCS_NON_INTERPOLABLE_BEGIN=3, SL_COMMENT=4, ML_COMMENT=5, REG_EXPR=6, 
		DOUBLE_QUOTES_BEGIN=7, PERCENT_LITERALS_BEGIN=8, OPEN_CURLY_BRACKET=9, 
		INTERPOLATION_END=10, HEREDOCS_INTERPOLABLE_BEGIN=11, REST=12, DOUBLE_QUOTES_END=13, 
		DOUBLE_QUOTES_INTERPOLATION_BEGIN=14, DOUBLE_QUOTES_INTERPOLATION_ATOM=15, 
		PERCENT_LITERALS_END=16, PERCENT_LITERALS_INTERPOLATION_BEGIN=17, PERCENT_LITERALS_INTERPOLATION_ATOM=18, 
		HEREDOCS_INTERPOLABLE_END=19, HEREDOCS_INTERPOLABLE_INTERPOLATION_BEGIN=20, 
		HEREDOCS_INTERPOLABLE_ATOM=21, HEREDOCS_NON_INTERPOLABLE_END=22, HEREDOCS_NON_INTERPOLABLE_ATOM=23;
	public const int
		RULE_compilationUnit = 0, RULE_doubleQuotesInterpolation = 1, RULE_doubleQuotesInterpolationAtom = 2, 
		RULE_percentLiteralsInterpolation = 3, RULE_percentLiteralsInterpolationAtom = 4, 
		RULE_heredocsInterpolaton = 5, RULE_heredocsInterpolableAtom = 6, RULE_heredocsNonInterpolable = 7, 
		RULE_heredocsNonInterpolableAtom = 8;
	public const int EOF = -1;
	public static readonly string[] ruleNames = {
		"compilationUnit", "doubleQuotesInterpolation", "doubleQuotesInterpolationAtom", 
		"percentLiteralsInterpolation", "percentLiteralsInterpolationAtom", "heredocsInterpolaton", 
		"heredocsInterpolableAtom", "heredocsNonInterpolable", "heredocsNonInterpolableAtom"
	};

	private static readonly string[] _LiteralNames = {
		null, null, null, null, null, null, null, null, null, null, "'}'"
	};
	private static readonly string[] _SymbolicNames = {
		null, "SINGLE_QUOTE_LITERAL", "NON_INTERPOLABLE_AND_REGEX_AND_COMMAND_PERCENT_LITERALS", 
		"HEREDOCS_NON_INTERPOLABLE_BEGIN", "SL_COMMENT", "ML_COMMENT", "REG_EXPR", 
		"DOUBLE_QUOTES_BEGIN", "PERCENT_LITERALS_BEGIN", "OPEN_CURLY_BRACKET", 
		"INTERPOLATION_END", "HEREDOCS_INTERPOLABLE_BEGIN", "REST", "DOUBLE_QUOTES_END", 
		"DOUBLE_QUOTES_INTERPOLATION_BEGIN", "DOUBLE_QUOTES_INTERPOLATION_ATOM", 
		"PERCENT_LITERALS_END", "PERCENT_LITERALS_INTERPOLATION_BEGIN", "PERCENT_LITERALS_INTERPOLATION_ATOM", 
		"HEREDOCS_INTERPOLABLE_END", "HEREDOCS_INTERPOLABLE_INTERPOLATION_BEGIN", 
		"HEREDOCS_INTERPOLABLE_ATOM", "HEREDOCS_NON_INTERPOLABLE_END", "HEREDOCS_NON_INTERPOLABLE_ATOM"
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

	[System.Obsolete("Use IRecognizer.Vocabulary instead.")]
	public override string[] TokenNames
	{
		get
		{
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

	public override string GrammarFileName { get { return "RubyCommentsRemoverParser.g4"; } }

	public override string[] RuleNames { get { return ruleNames; } }

	public override string SerializedAtn { get { return _serializedATN; } }

	public StringBuilder newContext = new StringBuilder();
	
	void ReplaceWithEmpty(string text)
	{
	   string[] splitters = {"\r\n", "\n", "\\\r\n", "\\\n"};

	   text
	      .Split(splitters, StringSplitOptions.None)
	      .Select(line => string.Empty)
	      .Aggregate(newContext, (sb, line) => sb.Append(line).Append(Environment.NewLine));
	      newContext.Length -= Environment.NewLine.Length; 
	}

	void ProcessNotAComment(string text)
	{
	   newContext.Append(text);
	}
	
	void ProcessComment(string text)
	{
	   ReplaceWithEmpty(text);
	}
	

	public RubyCommentsRemoverParser(ITokenStream input) : base(input)
	{
		_interp = new ParserATNSimulator(this, _ATN);
	}
	[RuleVersion(0)]
	public CompilationUnitContext compilationUnit() {
		CompilationUnitContext _localctx = new CompilationUnitContext(_ctx, State);
		EnterRule(_localctx, 0, RULE_compilationUnit);
		int _alt;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 46;
			ErrorHandler.Sync(this);
			_alt = Interpreter.AdaptivePredict(_input,1,_ctx);
			while (_alt!=2 && _alt!=global::Antlr4.Runtime.Atn.ATN.InvalidAltNumber) {
				if (_alt==1) {
					{
					State = 44;
					ErrorHandler.Sync(this);
					switch ( Interpreter.AdaptivePredict(_input,0,_ctx) ) {
					case 1:
						{
						State = 18; _localctx._SINGLE_QUOTE_LITERAL = Match(SINGLE_QUOTE_LITERAL);
						ProcessNotAComment(_localctx._SINGLE_QUOTE_LITERAL != null ? _localctx._SINGLE_QUOTE_LITERAL.Text : null);
						}
						break;

					case 2:
						{
						State = 20; _localctx._NON_INTERPOLABLE_AND_REGEX_AND_COMMAND_PERCENT_LITERALS = Match(NON_INTERPOLABLE_AND_REGEX_AND_COMMAND_PERCENT_LITERALS);
						ProcessNotAComment(_localctx._NON_INTERPOLABLE_AND_REGEX_AND_COMMAND_PERCENT_LITERALS != null ? _localctx._NON_INTERPOLABLE_AND_REGEX_AND_COMMAND_PERCENT_LITERALS.Text : null);
						}
						break;

					case 3:
						{
						State = 22; _localctx._REG_EXPR = Match(REG_EXPR);
						ProcessNotAComment(_localctx._REG_EXPR != null ? _localctx._REG_EXPR.Text : null);
						}
						break;

					case 4:
						{
						State = 24; _localctx._SL_COMMENT = Match(SL_COMMENT);
						ProcessComment(_localctx._SL_COMMENT != null ? _localctx._SL_COMMENT.Text : null);
						}
						break;

					case 5:
						{
						State = 26; _localctx._ML_COMMENT = Match(ML_COMMENT);
						ProcessComment(_localctx._ML_COMMENT != null ? _localctx._ML_COMMENT.Text : null);
						}
						break;

					case 6:
						{
						State = 28; _localctx._REST = Match(REST);
						 ProcessNotAComment( _localctx._REST != null ? _localctx._REST.Text : null); 
						}
						break;

					case 7:
						{
						{
						State = 30;
						if (!( _input.La(1) != EOF)) throw new FailedPredicateException(this, "_input.La(1) != EOF");
						State = 31; heredocsInterpolaton();
						}
						}
						break;

					case 8:
						{
						{
						State = 34;
						if (!( _input.La(1) != EOF)) throw new FailedPredicateException(this, "_input.La(1) != EOF");
						State = 35; heredocsNonInterpolable();
						}
						}
						break;

					case 9:
						{
						{
						State = 38; doubleQuotesInterpolation();
						}
						}
						break;

					case 10:
						{
						{
						State = 41; percentLiteralsInterpolation();
						}
						}
						break;
					}
					} 
				}
				State = 48;
				ErrorHandler.Sync(this);
				_alt = Interpreter.AdaptivePredict(_input,1,_ctx);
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
	public DoubleQuotesInterpolationContext doubleQuotesInterpolation() {
		DoubleQuotesInterpolationContext _localctx = new DoubleQuotesInterpolationContext(_ctx, State);
		EnterRule(_localctx, 2, RULE_doubleQuotesInterpolation);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 49; _localctx._DOUBLE_QUOTES_BEGIN = Match(DOUBLE_QUOTES_BEGIN);
			 ProcessNotAComment( _localctx._DOUBLE_QUOTES_BEGIN != null ? _localctx._DOUBLE_QUOTES_BEGIN.Text : null); 
			State = 54;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			while (_la==DOUBLE_QUOTES_INTERPOLATION_BEGIN || _la==DOUBLE_QUOTES_INTERPOLATION_ATOM) {
				{
				{
				State = 51; doubleQuotesInterpolationAtom();
				}
				}
				State = 56;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
			}
			State = 57; _localctx._DOUBLE_QUOTES_END = Match(DOUBLE_QUOTES_END);
			 ProcessNotAComment( _localctx._DOUBLE_QUOTES_END != null ? _localctx._DOUBLE_QUOTES_END.Text : null); 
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
	public DoubleQuotesInterpolationAtomContext doubleQuotesInterpolationAtom() {
		DoubleQuotesInterpolationAtomContext _localctx = new DoubleQuotesInterpolationAtomContext(_ctx, State);
		EnterRule(_localctx, 4, RULE_doubleQuotesInterpolationAtom);
		try {
			State = 68;
			ErrorHandler.Sync(this);
			switch (_input.La(1)) {
			case DOUBLE_QUOTES_INTERPOLATION_ATOM:
				EnterOuterAlt(_localctx, 1);
				{
				State = 60; _localctx._DOUBLE_QUOTES_INTERPOLATION_ATOM = Match(DOUBLE_QUOTES_INTERPOLATION_ATOM);
				 ProcessNotAComment( _localctx._DOUBLE_QUOTES_INTERPOLATION_ATOM != null ? _localctx._DOUBLE_QUOTES_INTERPOLATION_ATOM.Text : null); 
				}
				break;
			case DOUBLE_QUOTES_INTERPOLATION_BEGIN:
				EnterOuterAlt(_localctx, 2);
				{
				State = 62; _localctx._DOUBLE_QUOTES_INTERPOLATION_BEGIN = Match(DOUBLE_QUOTES_INTERPOLATION_BEGIN);
				 ProcessNotAComment( _localctx._DOUBLE_QUOTES_INTERPOLATION_BEGIN != null ? _localctx._DOUBLE_QUOTES_INTERPOLATION_BEGIN.Text : null); 
				State = 64; compilationUnit();
				State = 65; _localctx._INTERPOLATION_END = Match(INTERPOLATION_END);
				 ProcessNotAComment( _localctx._INTERPOLATION_END != null ? _localctx._INTERPOLATION_END.Text : null); 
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
	public PercentLiteralsInterpolationContext percentLiteralsInterpolation() {
		PercentLiteralsInterpolationContext _localctx = new PercentLiteralsInterpolationContext(_ctx, State);
		EnterRule(_localctx, 6, RULE_percentLiteralsInterpolation);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 70; _localctx._PERCENT_LITERALS_BEGIN = Match(PERCENT_LITERALS_BEGIN);
			 ProcessNotAComment( _localctx._PERCENT_LITERALS_BEGIN != null ? _localctx._PERCENT_LITERALS_BEGIN.Text : null); 
			State = 75;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			while (_la==PERCENT_LITERALS_INTERPOLATION_BEGIN || _la==PERCENT_LITERALS_INTERPOLATION_ATOM) {
				{
				{
				State = 72; percentLiteralsInterpolationAtom();
				}
				}
				State = 77;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
			}
			State = 78; _localctx._PERCENT_LITERALS_END = Match(PERCENT_LITERALS_END);
			 ProcessNotAComment( _localctx._PERCENT_LITERALS_END != null ? _localctx._PERCENT_LITERALS_END.Text : null); 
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
	public PercentLiteralsInterpolationAtomContext percentLiteralsInterpolationAtom() {
		PercentLiteralsInterpolationAtomContext _localctx = new PercentLiteralsInterpolationAtomContext(_ctx, State);
		EnterRule(_localctx, 8, RULE_percentLiteralsInterpolationAtom);
		try {
			State = 89;
			ErrorHandler.Sync(this);
			switch (_input.La(1)) {
			case PERCENT_LITERALS_INTERPOLATION_ATOM:
				EnterOuterAlt(_localctx, 1);
				{
				State = 81; _localctx._PERCENT_LITERALS_INTERPOLATION_ATOM = Match(PERCENT_LITERALS_INTERPOLATION_ATOM);
				 ProcessNotAComment( _localctx._PERCENT_LITERALS_INTERPOLATION_ATOM != null ? _localctx._PERCENT_LITERALS_INTERPOLATION_ATOM.Text : null); 
				}
				break;
			case PERCENT_LITERALS_INTERPOLATION_BEGIN:
				EnterOuterAlt(_localctx, 2);
				{
				State = 83; _localctx._PERCENT_LITERALS_INTERPOLATION_BEGIN = Match(PERCENT_LITERALS_INTERPOLATION_BEGIN);
				 ProcessNotAComment( _localctx._PERCENT_LITERALS_INTERPOLATION_BEGIN != null ? _localctx._PERCENT_LITERALS_INTERPOLATION_BEGIN.Text : null); 
				State = 85; compilationUnit();
				State = 86; _localctx._INTERPOLATION_END = Match(INTERPOLATION_END);
				 ProcessNotAComment( _localctx._INTERPOLATION_END != null ? _localctx._INTERPOLATION_END.Text : null); 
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
	public HeredocsInterpolatonContext heredocsInterpolaton() {
		HeredocsInterpolatonContext _localctx = new HeredocsInterpolatonContext(_ctx, State);
		EnterRule(_localctx, 10, RULE_heredocsInterpolaton);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 94;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			while (_la==HEREDOCS_INTERPOLABLE_INTERPOLATION_BEGIN || _la==HEREDOCS_INTERPOLABLE_ATOM) {
				{
				{
				State = 91; heredocsInterpolableAtom();
				}
				}
				State = 96;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
			}
			State = 97; _localctx._HEREDOCS_INTERPOLABLE_END = Match(HEREDOCS_INTERPOLABLE_END);
			 ProcessNotAComment( _localctx._HEREDOCS_INTERPOLABLE_END != null ? _localctx._HEREDOCS_INTERPOLABLE_END.Text : null); 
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
	public HeredocsInterpolableAtomContext heredocsInterpolableAtom() {
		HeredocsInterpolableAtomContext _localctx = new HeredocsInterpolableAtomContext(_ctx, State);
		EnterRule(_localctx, 12, RULE_heredocsInterpolableAtom);
		try {
			State = 108;
			ErrorHandler.Sync(this);
			switch (_input.La(1)) {
			case HEREDOCS_INTERPOLABLE_ATOM:
				EnterOuterAlt(_localctx, 1);
				{
				State = 100; _localctx._HEREDOCS_INTERPOLABLE_ATOM = Match(HEREDOCS_INTERPOLABLE_ATOM);
				 ProcessNotAComment( _localctx._HEREDOCS_INTERPOLABLE_ATOM != null ? _localctx._HEREDOCS_INTERPOLABLE_ATOM.Text : null); 
				}
				break;
			case HEREDOCS_INTERPOLABLE_INTERPOLATION_BEGIN:
				EnterOuterAlt(_localctx, 2);
				{
				State = 102; _localctx._HEREDOCS_INTERPOLABLE_INTERPOLATION_BEGIN = Match(HEREDOCS_INTERPOLABLE_INTERPOLATION_BEGIN);
				 ProcessNotAComment( _localctx._HEREDOCS_INTERPOLABLE_INTERPOLATION_BEGIN != null ? _localctx._HEREDOCS_INTERPOLABLE_INTERPOLATION_BEGIN.Text : null); 
				State = 104; compilationUnit();
				State = 105; _localctx._INTERPOLATION_END = Match(INTERPOLATION_END);
				 ProcessNotAComment( _localctx._INTERPOLATION_END != null ? _localctx._INTERPOLATION_END.Text : null); 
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
	public HeredocsNonInterpolableContext heredocsNonInterpolable() {
		HeredocsNonInterpolableContext _localctx = new HeredocsNonInterpolableContext(_ctx, State);
		EnterRule(_localctx, 14, RULE_heredocsNonInterpolable);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 113;
			ErrorHandler.Sync(this);
			_la = _input.La(1);
			while (_la==HEREDOCS_NON_INTERPOLABLE_ATOM) {
				{
				{
				State = 110; heredocsNonInterpolableAtom();
				}
				}
				State = 115;
				ErrorHandler.Sync(this);
				_la = _input.La(1);
			}
			State = 116; _localctx._HEREDOCS_NON_INTERPOLABLE_END = Match(HEREDOCS_NON_INTERPOLABLE_END);
			 ProcessNotAComment( _localctx._HEREDOCS_NON_INTERPOLABLE_END != null ? _localctx._HEREDOCS_NON_INTERPOLABLE_END.Text : null); 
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
	public HeredocsNonInterpolableAtomContext heredocsNonInterpolableAtom() {
		HeredocsNonInterpolableAtomContext _localctx = new HeredocsNonInterpolableAtomContext(_ctx, State);
		EnterRule(_localctx, 16, RULE_heredocsNonInterpolableAtom);
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 119; _localctx._HEREDOCS_NON_INTERPOLABLE_ATOM = Match(HEREDOCS_NON_INTERPOLABLE_ATOM);
			 ProcessNotAComment( _localctx._HEREDOCS_NON_INTERPOLABLE_ATOM != null ? _localctx._HEREDOCS_NON_INTERPOLABLE_ATOM.Text : null); 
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

	public override bool Sempred(RuleContext _localctx, int ruleIndex, int predIndex) {
		switch (ruleIndex) {
		case 0: return compilationUnit_sempred((CompilationUnitContext)_localctx, predIndex);
		}
		return true;
	}
	private bool compilationUnit_sempred(CompilationUnitContext _localctx, int predIndex) {
		switch (predIndex) {
		case 0: return _input.La(1) != EOF;
		case 1: return _input.La(1) != EOF;
		}
		return true;
	}

	public static readonly string _serializedATN = "\x3\xAF6F\x8320\x479D\xB75C\x4880\x1605\x191C\xAB37\x3\x19}\x4\x2\t\x2"+
		"\x4\x3\t\x3\x4\x4\t\x4\x4\x5\t\x5\x4\x6\t\x6\x4\a\t\a\x4\b\t\b\x4\t\t"+
		"\t\x4\n\t\n\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2"+
		"\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3\x2\x3"+
		"\x2\x3\x2\x3\x2\x3\x2\x3\x2\a\x2/\n\x2\f\x2\xE\x2\x32\v\x2\x3\x3\x3\x3"+
		"\x3\x3\a\x3\x37\n\x3\f\x3\xE\x3:\v\x3\x3\x3\x3\x3\x3\x3\x3\x4\x3\x4\x3"+
		"\x4\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4\x5\x4G\n\x4\x3\x5\x3\x5\x3\x5\a\x5L"+
		"\n\x5\f\x5\xE\x5O\v\x5\x3\x5\x3\x5\x3\x5\x3\x6\x3\x6\x3\x6\x3\x6\x3\x6"+
		"\x3\x6\x3\x6\x3\x6\x5\x6\\\n\x6\x3\a\a\a_\n\a\f\a\xE\a\x62\v\a\x3\a\x3"+
		"\a\x3\a\x3\b\x3\b\x3\b\x3\b\x3\b\x3\b\x3\b\x3\b\x5\bo\n\b\x3\t\a\tr\n"+
		"\t\f\t\xE\tu\v\t\x3\t\x3\t\x3\t\x3\n\x3\n\x3\n\x3\n\x2\x2\x2\v\x2\x2\x4"+
		"\x2\x6\x2\b\x2\n\x2\f\x2\xE\x2\x10\x2\x12\x2\x2\x2\x84\x2\x30\x3\x2\x2"+
		"\x2\x4\x33\x3\x2\x2\x2\x6\x46\x3\x2\x2\x2\bH\x3\x2\x2\x2\n[\x3\x2\x2\x2"+
		"\f`\x3\x2\x2\x2\xEn\x3\x2\x2\x2\x10s\x3\x2\x2\x2\x12y\x3\x2\x2\x2\x14"+
		"\x15\a\x3\x2\x2\x15/\b\x2\x1\x2\x16\x17\a\x4\x2\x2\x17/\b\x2\x1\x2\x18"+
		"\x19\a\b\x2\x2\x19/\b\x2\x1\x2\x1A\x1B\a\x6\x2\x2\x1B/\b\x2\x1\x2\x1C"+
		"\x1D\a\a\x2\x2\x1D/\b\x2\x1\x2\x1E\x1F\a\xE\x2\x2\x1F/\b\x2\x1\x2 !\x6"+
		"\x2\x2\x2!\"\x5\f\a\x2\"#\b\x2\x1\x2#/\x3\x2\x2\x2$%\x6\x2\x3\x2%&\x5"+
		"\x10\t\x2&\'\b\x2\x1\x2\'/\x3\x2\x2\x2()\x5\x4\x3\x2)*\b\x2\x1\x2*/\x3"+
		"\x2\x2\x2+,\x5\b\x5\x2,-\b\x2\x1\x2-/\x3\x2\x2\x2.\x14\x3\x2\x2\x2.\x16"+
		"\x3\x2\x2\x2.\x18\x3\x2\x2\x2.\x1A\x3\x2\x2\x2.\x1C\x3\x2\x2\x2.\x1E\x3"+
		"\x2\x2\x2. \x3\x2\x2\x2.$\x3\x2\x2\x2.(\x3\x2\x2\x2.+\x3\x2\x2\x2/\x32"+
		"\x3\x2\x2\x2\x30.\x3\x2\x2\x2\x30\x31\x3\x2\x2\x2\x31\x3\x3\x2\x2\x2\x32"+
		"\x30\x3\x2\x2\x2\x33\x34\a\t\x2\x2\x34\x38\b\x3\x1\x2\x35\x37\x5\x6\x4"+
		"\x2\x36\x35\x3\x2\x2\x2\x37:\x3\x2\x2\x2\x38\x36\x3\x2\x2\x2\x38\x39\x3"+
		"\x2\x2\x2\x39;\x3\x2\x2\x2:\x38\x3\x2\x2\x2;<\a\xF\x2\x2<=\b\x3\x1\x2"+
		"=\x5\x3\x2\x2\x2>?\a\x11\x2\x2?G\b\x4\x1\x2@\x41\a\x10\x2\x2\x41\x42\b"+
		"\x4\x1\x2\x42\x43\x5\x2\x2\x2\x43\x44\a\f\x2\x2\x44\x45\b\x4\x1\x2\x45"+
		"G\x3\x2\x2\x2\x46>\x3\x2\x2\x2\x46@\x3\x2\x2\x2G\a\x3\x2\x2\x2HI\a\n\x2"+
		"\x2IM\b\x5\x1\x2JL\x5\n\x6\x2KJ\x3\x2\x2\x2LO\x3\x2\x2\x2MK\x3\x2\x2\x2"+
		"MN\x3\x2\x2\x2NP\x3\x2\x2\x2OM\x3\x2\x2\x2PQ\a\x12\x2\x2QR\b\x5\x1\x2"+
		"R\t\x3\x2\x2\x2ST\a\x14\x2\x2T\\\b\x6\x1\x2UV\a\x13\x2\x2VW\b\x6\x1\x2"+
		"WX\x5\x2\x2\x2XY\a\f\x2\x2YZ\b\x6\x1\x2Z\\\x3\x2\x2\x2[S\x3\x2\x2\x2["+
		"U\x3\x2\x2\x2\\\v\x3\x2\x2\x2]_\x5\xE\b\x2^]\x3\x2\x2\x2_\x62\x3\x2\x2"+
		"\x2`^\x3\x2\x2\x2`\x61\x3\x2\x2\x2\x61\x63\x3\x2\x2\x2\x62`\x3\x2\x2\x2"+
		"\x63\x64\a\x15\x2\x2\x64\x65\b\a\x1\x2\x65\r\x3\x2\x2\x2\x66g\a\x17\x2"+
		"\x2go\b\b\x1\x2hi\a\x16\x2\x2ij\b\b\x1\x2jk\x5\x2\x2\x2kl\a\f\x2\x2lm"+
		"\b\b\x1\x2mo\x3\x2\x2\x2n\x66\x3\x2\x2\x2nh\x3\x2\x2\x2o\xF\x3\x2\x2\x2"+
		"pr\x5\x12\n\x2qp\x3\x2\x2\x2ru\x3\x2\x2\x2sq\x3\x2\x2\x2st\x3\x2\x2\x2"+
		"tv\x3\x2\x2\x2us\x3\x2\x2\x2vw\a\x18\x2\x2wx\b\t\x1\x2x\x11\x3\x2\x2\x2"+
		"yz\a\x19\x2\x2z{\b\n\x1\x2{\x13\x3\x2\x2\x2\v.\x30\x38\x46M[`ns";
	public static readonly ATN _ATN =
		new ATNDeserializer().Deserialize(_serializedATN.ToCharArray());
	public class CompilationUnitContext : ParserRuleContext {
		public IToken _SINGLE_QUOTE_LITERAL;
		public IToken _NON_INTERPOLABLE_AND_REGEX_AND_COMMAND_PERCENT_LITERALS;
		public IToken _REG_EXPR;
		public IToken _SL_COMMENT;
		public IToken _ML_COMMENT;
		public IToken _REST;
		public ITerminalNode[] SINGLE_QUOTE_LITERAL() { return GetTokens(RubyCommentsRemoverParser.SINGLE_QUOTE_LITERAL); }
		public ITerminalNode SINGLE_QUOTE_LITERAL(int i) {
			return GetToken(RubyCommentsRemoverParser.SINGLE_QUOTE_LITERAL, i);
		}
		public ITerminalNode[] NON_INTERPOLABLE_AND_REGEX_AND_COMMAND_PERCENT_LITERALS() { return GetTokens(RubyCommentsRemoverParser.NON_INTERPOLABLE_AND_REGEX_AND_COMMAND_PERCENT_LITERALS); }
		public ITerminalNode NON_INTERPOLABLE_AND_REGEX_AND_COMMAND_PERCENT_LITERALS(int i) {
			return GetToken(RubyCommentsRemoverParser.NON_INTERPOLABLE_AND_REGEX_AND_COMMAND_PERCENT_LITERALS, i);
		}
		public ITerminalNode[] REG_EXPR() { return GetTokens(RubyCommentsRemoverParser.REG_EXPR); }
		public ITerminalNode REG_EXPR(int i) {
			return GetToken(RubyCommentsRemoverParser.REG_EXPR, i);
		}
		public ITerminalNode[] SL_COMMENT() { return GetTokens(RubyCommentsRemoverParser.SL_COMMENT); }
		public ITerminalNode SL_COMMENT(int i) {
			return GetToken(RubyCommentsRemoverParser.SL_COMMENT, i);
		}
		public ITerminalNode[] ML_COMMENT() { return GetTokens(RubyCommentsRemoverParser.ML_COMMENT); }
		public ITerminalNode ML_COMMENT(int i) {
			return GetToken(RubyCommentsRemoverParser.ML_COMMENT, i);
		}
		public ITerminalNode[] REST() { return GetTokens(RubyCommentsRemoverParser.REST); }
		public ITerminalNode REST(int i) {
			return GetToken(RubyCommentsRemoverParser.REST, i);
		}
		public HeredocsInterpolatonContext[] heredocsInterpolaton() {
			return GetRuleContexts<HeredocsInterpolatonContext>();
		}
		public HeredocsInterpolatonContext heredocsInterpolaton(int i) {
			return GetRuleContext<HeredocsInterpolatonContext>(i);
		}
		public HeredocsNonInterpolableContext[] heredocsNonInterpolable() {
			return GetRuleContexts<HeredocsNonInterpolableContext>();
		}
		public HeredocsNonInterpolableContext heredocsNonInterpolable(int i) {
			return GetRuleContext<HeredocsNonInterpolableContext>(i);
		}
		public DoubleQuotesInterpolationContext[] doubleQuotesInterpolation() {
			return GetRuleContexts<DoubleQuotesInterpolationContext>();
		}
		public DoubleQuotesInterpolationContext doubleQuotesInterpolation(int i) {
			return GetRuleContext<DoubleQuotesInterpolationContext>(i);
		}
		public PercentLiteralsInterpolationContext[] percentLiteralsInterpolation() {
			return GetRuleContexts<PercentLiteralsInterpolationContext>();
		}
		public PercentLiteralsInterpolationContext percentLiteralsInterpolation(int i) {
			return GetRuleContext<PercentLiteralsInterpolationContext>(i);
		}
		public CompilationUnitContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_compilationUnit; } }
		public override void EnterRule(IParseTreeListener listener) {
			IRubyCommentsRemoverParserListener typedListener = listener as IRubyCommentsRemoverParserListener;
			if (typedListener != null) typedListener.EnterCompilationUnit(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IRubyCommentsRemoverParserListener typedListener = listener as IRubyCommentsRemoverParserListener;
			if (typedListener != null) typedListener.ExitCompilationUnit(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IRubyCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IRubyCommentsRemoverParserVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitCompilationUnit(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class DoubleQuotesInterpolationContext : ParserRuleContext {
		public IToken _DOUBLE_QUOTES_BEGIN;
		public IToken _DOUBLE_QUOTES_END;
		public ITerminalNode DOUBLE_QUOTES_BEGIN() { return GetToken(RubyCommentsRemoverParser.DOUBLE_QUOTES_BEGIN, 0); }
		public ITerminalNode DOUBLE_QUOTES_END() { return GetToken(RubyCommentsRemoverParser.DOUBLE_QUOTES_END, 0); }
		public DoubleQuotesInterpolationAtomContext[] doubleQuotesInterpolationAtom() {
			return GetRuleContexts<DoubleQuotesInterpolationAtomContext>();
		}
		public DoubleQuotesInterpolationAtomContext doubleQuotesInterpolationAtom(int i) {
			return GetRuleContext<DoubleQuotesInterpolationAtomContext>(i);
		}
		public DoubleQuotesInterpolationContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_doubleQuotesInterpolation; } }
		public override void EnterRule(IParseTreeListener listener) {
			IRubyCommentsRemoverParserListener typedListener = listener as IRubyCommentsRemoverParserListener;
			if (typedListener != null) typedListener.EnterDoubleQuotesInterpolation(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IRubyCommentsRemoverParserListener typedListener = listener as IRubyCommentsRemoverParserListener;
			if (typedListener != null) typedListener.ExitDoubleQuotesInterpolation(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IRubyCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IRubyCommentsRemoverParserVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitDoubleQuotesInterpolation(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class DoubleQuotesInterpolationAtomContext : ParserRuleContext {
		public IToken _DOUBLE_QUOTES_INTERPOLATION_ATOM;
		public IToken _DOUBLE_QUOTES_INTERPOLATION_BEGIN;
		public IToken _INTERPOLATION_END;
		public ITerminalNode DOUBLE_QUOTES_INTERPOLATION_ATOM() { return GetToken(RubyCommentsRemoverParser.DOUBLE_QUOTES_INTERPOLATION_ATOM, 0); }
		public ITerminalNode DOUBLE_QUOTES_INTERPOLATION_BEGIN() { return GetToken(RubyCommentsRemoverParser.DOUBLE_QUOTES_INTERPOLATION_BEGIN, 0); }
		public CompilationUnitContext compilationUnit() {
			return GetRuleContext<CompilationUnitContext>(0);
		}
		public ITerminalNode INTERPOLATION_END() { return GetToken(RubyCommentsRemoverParser.INTERPOLATION_END, 0); }
		public DoubleQuotesInterpolationAtomContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_doubleQuotesInterpolationAtom; } }
		public override void EnterRule(IParseTreeListener listener) {
			IRubyCommentsRemoverParserListener typedListener = listener as IRubyCommentsRemoverParserListener;
			if (typedListener != null) typedListener.EnterDoubleQuotesInterpolationAtom(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IRubyCommentsRemoverParserListener typedListener = listener as IRubyCommentsRemoverParserListener;
			if (typedListener != null) typedListener.ExitDoubleQuotesInterpolationAtom(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IRubyCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IRubyCommentsRemoverParserVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitDoubleQuotesInterpolationAtom(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class PercentLiteralsInterpolationContext : ParserRuleContext {
		public IToken _PERCENT_LITERALS_BEGIN;
		public IToken _PERCENT_LITERALS_END;
		public ITerminalNode PERCENT_LITERALS_BEGIN() { return GetToken(RubyCommentsRemoverParser.PERCENT_LITERALS_BEGIN, 0); }
		public ITerminalNode PERCENT_LITERALS_END() { return GetToken(RubyCommentsRemoverParser.PERCENT_LITERALS_END, 0); }
		public PercentLiteralsInterpolationAtomContext[] percentLiteralsInterpolationAtom() {
			return GetRuleContexts<PercentLiteralsInterpolationAtomContext>();
		}
		public PercentLiteralsInterpolationAtomContext percentLiteralsInterpolationAtom(int i) {
			return GetRuleContext<PercentLiteralsInterpolationAtomContext>(i);
		}
		public PercentLiteralsInterpolationContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_percentLiteralsInterpolation; } }
		public override void EnterRule(IParseTreeListener listener) {
			IRubyCommentsRemoverParserListener typedListener = listener as IRubyCommentsRemoverParserListener;
			if (typedListener != null) typedListener.EnterPercentLiteralsInterpolation(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IRubyCommentsRemoverParserListener typedListener = listener as IRubyCommentsRemoverParserListener;
			if (typedListener != null) typedListener.ExitPercentLiteralsInterpolation(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IRubyCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IRubyCommentsRemoverParserVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitPercentLiteralsInterpolation(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class PercentLiteralsInterpolationAtomContext : ParserRuleContext {
		public IToken _PERCENT_LITERALS_INTERPOLATION_ATOM;
		public IToken _PERCENT_LITERALS_INTERPOLATION_BEGIN;
		public IToken _INTERPOLATION_END;
		public ITerminalNode PERCENT_LITERALS_INTERPOLATION_ATOM() { return GetToken(RubyCommentsRemoverParser.PERCENT_LITERALS_INTERPOLATION_ATOM, 0); }
		public ITerminalNode PERCENT_LITERALS_INTERPOLATION_BEGIN() { return GetToken(RubyCommentsRemoverParser.PERCENT_LITERALS_INTERPOLATION_BEGIN, 0); }
		public CompilationUnitContext compilationUnit() {
			return GetRuleContext<CompilationUnitContext>(0);
		}
		public ITerminalNode INTERPOLATION_END() { return GetToken(RubyCommentsRemoverParser.INTERPOLATION_END, 0); }
		public PercentLiteralsInterpolationAtomContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_percentLiteralsInterpolationAtom; } }
		public override void EnterRule(IParseTreeListener listener) {
			IRubyCommentsRemoverParserListener typedListener = listener as IRubyCommentsRemoverParserListener;
			if (typedListener != null) typedListener.EnterPercentLiteralsInterpolationAtom(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IRubyCommentsRemoverParserListener typedListener = listener as IRubyCommentsRemoverParserListener;
			if (typedListener != null) typedListener.ExitPercentLiteralsInterpolationAtom(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IRubyCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IRubyCommentsRemoverParserVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitPercentLiteralsInterpolationAtom(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class HeredocsInterpolatonContext : ParserRuleContext {
		public IToken _HEREDOCS_INTERPOLABLE_END;
		public ITerminalNode HEREDOCS_INTERPOLABLE_END() { return GetToken(RubyCommentsRemoverParser.HEREDOCS_INTERPOLABLE_END, 0); }
		public HeredocsInterpolableAtomContext[] heredocsInterpolableAtom() {
			return GetRuleContexts<HeredocsInterpolableAtomContext>();
		}
		public HeredocsInterpolableAtomContext heredocsInterpolableAtom(int i) {
			return GetRuleContext<HeredocsInterpolableAtomContext>(i);
		}
		public HeredocsInterpolatonContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_heredocsInterpolaton; } }
		public override void EnterRule(IParseTreeListener listener) {
			IRubyCommentsRemoverParserListener typedListener = listener as IRubyCommentsRemoverParserListener;
			if (typedListener != null) typedListener.EnterHeredocsInterpolaton(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IRubyCommentsRemoverParserListener typedListener = listener as IRubyCommentsRemoverParserListener;
			if (typedListener != null) typedListener.ExitHeredocsInterpolaton(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IRubyCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IRubyCommentsRemoverParserVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitHeredocsInterpolaton(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class HeredocsInterpolableAtomContext : ParserRuleContext {
		public IToken _HEREDOCS_INTERPOLABLE_ATOM;
		public IToken _HEREDOCS_INTERPOLABLE_INTERPOLATION_BEGIN;
		public IToken _INTERPOLATION_END;
		public ITerminalNode HEREDOCS_INTERPOLABLE_ATOM() { return GetToken(RubyCommentsRemoverParser.HEREDOCS_INTERPOLABLE_ATOM, 0); }
		public ITerminalNode HEREDOCS_INTERPOLABLE_INTERPOLATION_BEGIN() { return GetToken(RubyCommentsRemoverParser.HEREDOCS_INTERPOLABLE_INTERPOLATION_BEGIN, 0); }
		public CompilationUnitContext compilationUnit() {
			return GetRuleContext<CompilationUnitContext>(0);
		}
		public ITerminalNode INTERPOLATION_END() { return GetToken(RubyCommentsRemoverParser.INTERPOLATION_END, 0); }
		public HeredocsInterpolableAtomContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_heredocsInterpolableAtom; } }
		public override void EnterRule(IParseTreeListener listener) {
			IRubyCommentsRemoverParserListener typedListener = listener as IRubyCommentsRemoverParserListener;
			if (typedListener != null) typedListener.EnterHeredocsInterpolableAtom(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IRubyCommentsRemoverParserListener typedListener = listener as IRubyCommentsRemoverParserListener;
			if (typedListener != null) typedListener.ExitHeredocsInterpolableAtom(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IRubyCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IRubyCommentsRemoverParserVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitHeredocsInterpolableAtom(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class HeredocsNonInterpolableContext : ParserRuleContext {
		public IToken _HEREDOCS_NON_INTERPOLABLE_END;
		public ITerminalNode HEREDOCS_NON_INTERPOLABLE_END() { return GetToken(RubyCommentsRemoverParser.HEREDOCS_NON_INTERPOLABLE_END, 0); }
		public HeredocsNonInterpolableAtomContext[] heredocsNonInterpolableAtom() {
			return GetRuleContexts<HeredocsNonInterpolableAtomContext>();
		}
		public HeredocsNonInterpolableAtomContext heredocsNonInterpolableAtom(int i) {
			return GetRuleContext<HeredocsNonInterpolableAtomContext>(i);
		}
		public HeredocsNonInterpolableContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_heredocsNonInterpolable; } }
		public override void EnterRule(IParseTreeListener listener) {
			IRubyCommentsRemoverParserListener typedListener = listener as IRubyCommentsRemoverParserListener;
			if (typedListener != null) typedListener.EnterHeredocsNonInterpolable(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IRubyCommentsRemoverParserListener typedListener = listener as IRubyCommentsRemoverParserListener;
			if (typedListener != null) typedListener.ExitHeredocsNonInterpolable(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IRubyCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IRubyCommentsRemoverParserVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitHeredocsNonInterpolable(this);
			else return visitor.VisitChildren(this);
		}
	}

	public class HeredocsNonInterpolableAtomContext : ParserRuleContext {
		public IToken _HEREDOCS_NON_INTERPOLABLE_ATOM;
		public ITerminalNode HEREDOCS_NON_INTERPOLABLE_ATOM() { return GetToken(RubyCommentsRemoverParser.HEREDOCS_NON_INTERPOLABLE_ATOM, 0); }
		public HeredocsNonInterpolableAtomContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_heredocsNonInterpolableAtom; } }
		public override void EnterRule(IParseTreeListener listener) {
			IRubyCommentsRemoverParserListener typedListener = listener as IRubyCommentsRemoverParserListener;
			if (typedListener != null) typedListener.EnterHeredocsNonInterpolableAtom(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			IRubyCommentsRemoverParserListener typedListener = listener as IRubyCommentsRemoverParserListener;
			if (typedListener != null) typedListener.ExitHeredocsNonInterpolableAtom(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IRubyCommentsRemoverParserVisitor<TResult> typedVisitor = visitor as IRubyCommentsRemoverParserVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitHeredocsNonInterpolableAtom(this);
			else return visitor.VisitChildren(this);
		}
	}
}
} // namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.RubyCommentsRemover
