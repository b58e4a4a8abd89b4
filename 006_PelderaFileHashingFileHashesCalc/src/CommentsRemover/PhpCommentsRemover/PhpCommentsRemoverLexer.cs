using System;
using System.Text.RegularExpressions;
using System.CodeDom.Compiler;
using Antlr4.Runtime;
using Antlr4.Runtime.Atn;
using DFA = Antlr4.Runtime.Dfa.DFA;
using Array = System.Array;
using Antlr4.Runtime.Misc;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PhpCommentsRemover
{
	[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
	[System.CLSCompliant(false)]
	public class PhpCommentsRemoverLexer : Lexer {
		public const int
			PHP_START=1, REST=2, PHP_END=3, ML_COMMENT=4, SL_COMMENT=5, SHELL_STYLE_COMMENT=6, 
			BACK_QUOTE_STRING=7, SINGLE_QUOTE_STRING=8, DOUBLE_QUOTE=9, CURLY_END=10, 
			NOWDOC_START=11, HEREDOC_START=12, PHP_REST=13, CURLY_DOLLAR=14, DOUBLE_QUOTEININTERPOLATION=15, 
			INTERPOLATIONSTRING_REST=16, HEREDOC_END=17, HEREDOC_CURLY_DOLLAR=18, 
			HEREDOC_REST=19, NOWDOC_END=20, NOWDOC_REST=21;
		public const int
			PHPMODE=1, INTERPOLATIONSTRINGMODE=2, HEREDOCMODE=3, NOWDOCMODE=4;
		public const int EOF = -1;
		public static string[] modeNames = {
			"DEFAULT_MODE", "PHPMODE", "INTERPOLATIONSTRINGMODE", "HEREDOCMODE", "NOWDOCMODE"
		};

		public static readonly string[] ruleNames = {
			"PHP_START", "REST", "PHP_END", "ML_COMMENT", "SL_COMMENT", "SHELL_STYLE_COMMENT", 
			"BACK_QUOTE_STRING", "SINGLE_QUOTE_STRING", "DOUBLE_QUOTE", "CURLY_END", 
			"NOWDOC_START", "HEREDOC_START", "PHP_REST", "CURLY_DOLLAR", "DOUBLE_QUOTEININTERPOLATION", 
			"INTERPOLATIONSTRING_REST", "HEREDOC_END", "HEREDOC_CURLY_DOLLAR", "HEREDOC_REST", 
			"NOWDOC_END", "NOWDOC_REST", "NameString", "Whitespace", "NEWLINE"
		};


		public override IToken NextToken()
        {
		    var result = base.NextToken();
            _lastToken = result;
            return result;
		}

		private void SetIsInInterpolationString(bool isInInterpolationString)
		{
		    _isInInterpolationString = isInInterpolationString;
		}

		private bool IsInInterpolationString()
		{
		    return _isInInterpolationString;
		}

         private void SaveDocIdentifier(string token)
        {
            _docIdentifer = _heredocsCharactersRegex.Replace(token, string.Empty).TrimStart();
        }

        private bool SameDocIdentifier(string token)
        {
            return _heredocsCharactersRegex.Replace(token, string.Empty).TrimStart() == _docIdentifer;
        }

	    private IToken _lastToken;
	    private bool _isInInterpolationString;
	    private string _docIdentifer;
	    
        public PhpCommentsRemoverLexer(ICharStream input)
			: base(input)
		{
		    _heredocsCharactersRegex = new Regex("[<\"',;)]+",
		            RegexOptions.Compiled);
            _interp = new LexerATNSimulator(this, _ATN);
		}

        private readonly Regex _heredocsCharactersRegex;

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
		public override string GrammarFileName { get { return "PhpCommentsRemoverLexer.g4"; } }

		public override string[] RuleNames { get { return ruleNames; } }

		[Obsolete("Use IRecognizer.Vocabulary instead.")]
		public override string[] TokenNames { get { return tokenNames; } }

		public override string[] ModeNames { get { return modeNames; } }

		public override string SerializedAtn { get { return _serializedATN; } }

		[Obsolete("Use Vocabulary instead.")]
		public static readonly string[] tokenNames = GenerateTokenNames(DefaultVocabulary, _SymbolicNames.Length);

		public static readonly string _serializedATN = "";
        public static readonly ATN _ATN = new ATNDeserializer().Deserialize(_serializedATN.ToCharArray());
		public override void Action(RuleContext _localctx, int ruleIndex, int actionIndex) {
			switch (ruleIndex) {
			case 8 : DOUBLE_QUOTE_action(_localctx, actionIndex); break;
			case 10 : NOWDOC_START_action(_localctx, actionIndex); break;
			case 11 : HEREDOC_START_action(_localctx, actionIndex); break;
			case 14 : DOUBLE_QUOTEININTERPOLATION_action(_localctx, actionIndex); break;
			case 17 : HEREDOC_CURLY_DOLLAR_action(_localctx, actionIndex); break;
			}
		}
		private void DOUBLE_QUOTE_action(RuleContext _localctx, int actionIndex) {
			switch (actionIndex) {
			case 0:  SetIsInInterpolationString(true); break;
			}
		}
		private void NOWDOC_START_action(RuleContext _localctx, int actionIndex) {
			switch (actionIndex) {
			case 1:  SaveDocIdentifier(Text); break;
			}
		}
		private void HEREDOC_START_action(RuleContext _localctx, int actionIndex) {
			switch (actionIndex) {
			case 2:  SaveDocIdentifier(Text); break;
			}
		}
		private void DOUBLE_QUOTEININTERPOLATION_action(RuleContext _localctx, int actionIndex) {
			switch (actionIndex) {
			case 3:  SetIsInInterpolationString(false); break;
			}
		}
		private void HEREDOC_CURLY_DOLLAR_action(RuleContext _localctx, int actionIndex) {
			switch (actionIndex) {
			case 4:  SetIsInInterpolationString(true); break;
			}
		}
		public override bool Sempred(RuleContext _localctx, int ruleIndex, int predIndex) {
			switch (ruleIndex) {
			case 9: return CURLY_END_sempred(_localctx, predIndex);
			case 16: return HEREDOC_END_sempred(_localctx, predIndex);
			case 19: return NOWDOC_END_sempred(_localctx, predIndex);
			}
			return true;
		}
		private bool CURLY_END_sempred(RuleContext _localctx, int predIndex) {
			switch (predIndex) {
			case 0: return IsInInterpolationString();
			}
			return true;
		}
		private bool HEREDOC_END_sempred(RuleContext _localctx, int predIndex) {
			switch (predIndex) {
			case 1: return Column == 0;
			case 2: return SameDocIdentifier(Text);
			}
			return true;
		}
		private bool NOWDOC_END_sempred(RuleContext _localctx, int predIndex) {
			switch (predIndex) {
			case 3: return Column == 0;
			case 4: return SameDocIdentifier(Text);
			}
			return true;
		}
	}
}
