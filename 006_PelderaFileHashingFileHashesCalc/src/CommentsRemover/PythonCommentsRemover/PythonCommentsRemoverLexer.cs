using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Antlr4.Runtime;
using Antlr4.Runtime.Atn;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Sharpen;
using DFA = Antlr4.Runtime.Dfa.DFA;

#pragma warning disable 0162
#pragma warning disable 0219
#pragma warning disable 1591


namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PythonCommentsRemover {
[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
[CLSCompliant(false)]
public class PythonCommentsRemoverLexer : Lexer {
	public const int
		STRING_LITERAL=1, SL_COMMENT=2, ML_COMMENT_FIRSTLINE=3, ML_STRING_LITERAL=4, 
		REST=5;
	public const int EOF=-1;
	public static string[] modeNames = {
		"DEFAULT_MODE"
	};

	public static readonly string[] ruleNames = {
		"STRING_LITERAL", "SL_COMMENT", "ML_COMMENT_FIRSTLINE", "ML_STRING_LITERAL", 
		"LONG_STRING", "LONG_STRING_ITEM", "LONG_STRING_CHAR", "STRING_ESCAPE_SEQ", 
		"NEWLINE", "REST"
	};


	private IToken _lastToken;
	[SuppressMessage("Design", "CA1720")]
	public override IToken NextToken() {
		var result = base.NextToken();
		_lastToken = result;
		return result;
	}


	public PythonCommentsRemoverLexer(ICharStream input)
		: base(input)
	{
		Interpreter = new LexerATNSimulator(this, _ATN);
	}

	private static readonly string[] _LiteralNames = {
	};
	private static readonly string[] _SymbolicNames = {
		null, "STRING_LITERAL", "SL_COMMENT", "ML_COMMENT_FIRSTLINE", "ML_STRING_LITERAL", 
		"REST"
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

	[Obsolete("Use Vocabulary instead.")]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
	public static readonly string[] tokenNames = GenerateTokenNames(DefaultVocabulary, _SymbolicNames.Length);

	[Obsolete("Use IRecognizer.Vocabulary instead.")]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
	public override string[] TokenNames
	{
		get
		{
			return tokenNames;
		}
	}


    public override string GrammarFileName { get { return "PythonCommentsRemoverLexer.g4"; } }

	public override string[] RuleNames { get { return ruleNames; } }

	public override string[] ModeNames { get { return modeNames; } }

	public override string SerializedAtn { get { return _serializedATN; } }

	public override bool Sempred(RuleContext _localctx, int ruleIndex, int predIndex) {
		switch (ruleIndex) {
		case 0: return STRING_LITERAL_sempred(_localctx, predIndex);
		case 1: return SL_COMMENT_sempred(_localctx, predIndex);
		case 2: return ML_COMMENT_FIRSTLINE_sempred(_localctx, predIndex);
		case 3: return ML_STRING_LITERAL_sempred(_localctx, predIndex);
		}
		return true;
	}
	private bool STRING_LITERAL_sempred(RuleContext _localctx, int predIndex) {
		switch (predIndex) {
		case 0: return Column != 0;
		case 1: return Column != 0;
		}
		return true;
	}
	private bool SL_COMMENT_sempred(RuleContext _localctx, int predIndex) {
		switch (predIndex) {
		case 2: return Column == 0;
		case 3: return Column == 0;
		}
		return true;
	}
	private bool ML_COMMENT_FIRSTLINE_sempred(RuleContext _localctx, int predIndex) {
		switch (predIndex) {
		case 4: return Column == 0;
		}
		return true;
	}
	private bool ML_STRING_LITERAL_sempred(RuleContext _localctx, int predIndex) {
		switch (predIndex) {
		case 5: return Column != 0;
		}
		return true;
	}
    public static readonly string _serializedATN =
    "";
    public static readonly ATN _ATN =
        new ATNDeserializer().Deserialize(_serializedATN.ToCharArray());
}
} // namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PythonCommentsRemover
