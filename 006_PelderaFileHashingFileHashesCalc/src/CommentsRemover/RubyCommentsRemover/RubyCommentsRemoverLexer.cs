using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Antlr4.Runtime;
using Antlr4.Runtime.Atn;
using Antlr4.Runtime.Misc;

namespace Peldera.FileHashing.FileHashesCalculator.CommentsRemover.RubyCommentsRemover
{
    [GeneratedCode("ANTLR", "4.6.6")]
    [CLSCompliant(false)]
    public class RubyCommentsRemoverLexer : Lexer
    {
        public const int SINGLE_QUOTE_LITERAL = 1;
        public const int NON_INTERPOLABLE_AND_REGEX_AND_COMMAND_PERCENT_LITERALS = 2;
        public const int HEREDOCS_NON_INTERPOLABLE_BEGIN = 3;
        public const int SL_COMMENT = 4;
        public const int ML_COMMENT = 5;
        public const int REG_EXPR = 6;
        public const int DOUBLE_QUOTES_BEGIN = 7;
        public const int PERCENT_LITERALS_BEGIN = 8;
        public const int OPEN_CURLY_BRACKET = 9;
        public const int INTERPOLATION_END = 10;
        public const int HEREDOCS_INTERPOLABLE_BEGIN = 11;
        public const int REST = 12;
        public const int DOUBLE_QUOTES_END = 13;
        public const int DOUBLE_QUOTES_INTERPOLATION_BEGIN = 14;
        public const int DOUBLE_QUOTES_INTERPOLATION_ATOM = 15;
        public const int PERCENT_LITERALS_END = 16;
        public const int PERCENT_LITERALS_INTERPOLATION_BEGIN = 17;
        public const int PERCENT_LITERALS_INTERPOLATION_ATOM = 18;
        public const int HEREDOCS_INTERPOLABLE_END = 19;
        public const int HEREDOCS_INTERPOLABLE_INTERPOLATION_BEGIN = 20;
        public const int HEREDOCS_INTERPOLABLE_ATOM = 21;
        public const int HEREDOCS_NON_INTERPOLABLE_END = 22;
        public const int HEREDOCS_NON_INTERPOLABLE_ATOM = 23;

        public const int DOUBLE_QUOTES_INTERPOLATION = 1;
        public const int PERCENT_LITERALS_INTERPOLATION = 2;
        public const int HEREDOCS_INTERPOLABLE = 3;
        public const int HEREDOCS_NON_INTERPOLABLE = 4;

        public const int EOF = -1;

        private int _delimiter;
        private Stack<int> _lastDelimiter = new Stack<int>();
        private Stack<HereDocsStackNode> _multipleHeredocs = new Stack<HereDocsStackNode>();
        private Stack<HereDocsStackNode> _currentLineHeredocs = new Stack<HereDocsStackNode>();
        private readonly Regex HeredocsCharactersRegex = new Regex("[<~\"'`-]+", RegexOptions.Compiled);

        private string ModeStack
        {
            get { return "[" + string.Join(',', _modeStack.Concat(new[] { _mode })) + "]"; }
        }

        private bool IsValidDelimiter(int c)
        {
            return !char.IsLetterOrDigit((char)c) && c < 127;
        }

        private int GetAlternativeDelimiter(int c)
        {
            char alternative;
            switch ((char)c)
            {
                case '(':
                    alternative = ')';
                    break;
                case '{':
                    alternative = '}';
                    break;
                case '[':
                    alternative = ']';
                    break;
                case '<':
                    alternative = '>';
                    break;
                default:
                    alternative = (char)c;
                    break;
            }
            return alternative;
        }

        private bool GetDelimiterUpdated()
        {
            _delimiter = GetAlternativeDelimiter(_input.La(-1));
            return true;
        }

        private string GetHereDocsIdentifier(string token)
        {
            return HeredocsCharactersRegex.Replace(token, "");
        }

        private bool CheckIfClosingIndentationIsAllowed(char c)
        {
            return c == '-' || c == '~';
        }

        private bool ShouldLeaveHereDocs()
        {
            if (Column != 0 || _multipleHeredocs.Count == 0)
                return false;

            HereDocsStackNode node = _multipleHeredocs.Peek();
            string hereDocsValue = node.HereDocsValue;
            int offset = 1;
            while (node.AllowsClosingIndentation && char.IsWhiteSpace((char)_input.La(offset)) && _input.La(offset) != -1)
                offset++;

            for (int index = offset; index < hereDocsValue.Length + offset; index++)
            {
                if ((char)_input.La(index) != hereDocsValue[index - offset])
                    return false;
            }
            return true;
        }

        private void CreateHereDocsNode(string value, bool allowsInterpolation)
        {
            string identifier = GetHereDocsIdentifier(value);
            HereDocsStackNode node = new HereDocsStackNode
            {
                HereDocsValue = identifier,
                AllowsInterpolation = allowsInterpolation,
                AllowsClosingIndentation = CheckIfClosingIndentationIsAllowed(value[2])
            };
            _currentLineHeredocs.Push(node);
        }

        private void ProcessPendingHereDocs()
        {
            while (_currentLineHeredocs.Count > 0)
            {
                bool allowsInterpolation = _currentLineHeredocs.Peek().AllowsInterpolation;
                _multipleHeredocs.Push(_currentLineHeredocs.Pop());
                if (allowsInterpolation)
                    PushMode(HEREDOCS_INTERPOLABLE);
                else
                    PushMode(HEREDOCS_NON_INTERPOLABLE);
            }
        }

        private bool CheckNewLineFollowing()
        {
            return _input.La(1) == '\r' || _input.La(1) == '\n' || _input.La(1) == -1;
        }

        public RubyCommentsRemoverLexer(ICharStream input)
            : base(input)
        {
            _interp = new LexerATNSimulator(this, _ATN);
        }

        private static string[] GenerateTokenNames(IVocabulary vocabulary, int length)
        {
            string[] names = new string[length];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = vocabulary.GetLiteralName(i);
                if (names[i] == null)
                    names[i] = vocabulary.GetSymbolicName(i);
                if (names[i] == null)
                    names[i] = "<INVALID>";
            }
            return names;
        }

        [Obsolete("Use IRecognizer.Vocabulary instead.")]
        public override string[] TokenNames
        {
            get { return tokenNames; }
        }

        [NotNull]
        public override IVocabulary Vocabulary
        {
            get { return DefaultVocabulary; }
        }

        public override string GrammarFileName { get { return "RubyCommentsRemoverLexer.g4"; } }

        public override string[] RuleNames { get { return ruleNames; } }

        public override string[] ModeNames { get { return modeNames; } }

        public override string SerializedAtn { get { return _serializedATN; } }

        public override void Action(RuleContext _localctx, int ruleIndex, int actionIndex)
        {
            switch (ruleIndex)
            {
                case 2: HEREDOCS_NON_INTERPOLABLE_BEGIN_action(_localctx, actionIndex); break;
                case 7: PERCENT_LITERALS_BEGIN_action(_localctx, actionIndex); break;
                case 8: OPEN_CURLY_BRACKET_action(_localctx, actionIndex); break;
                case 9: INTERPOLATION_END_action(_localctx, actionIndex); break;
                case 10: HEREDOCS_INTERPOLABLE_BEGIN_action(_localctx, actionIndex); break;
                case 15: REST_action(_localctx, actionIndex); break;
                case 18: DOUBLE_QUOTES_INTERPOLATION_ATOM_action(_localctx, actionIndex); break;
                case 19: PERCENT_LITERALS_END_action(_localctx, actionIndex); break;
                case 21: PERCENT_LITERALS_INTERPOLATION_ATOM_action(_localctx, actionIndex); break;
                case 22: HEREDOCS_INTERPOLABLE_END_action(_localctx, actionIndex); break;
                case 24: HEREDOCS_INTERPOLABLE_ATOM_action(_localctx, actionIndex); break;
                case 25: HEREDOCS_NON_INTERPOLABLE_END_action(_localctx, actionIndex); break;
            }
        }

        private void HEREDOCS_NON_INTERPOLABLE_BEGIN_action(RuleContext _localctx, int actionIndex)
        {
            switch (actionIndex)
            {
                case 0:
                    CreateHereDocsNode(Text, false);
                    break;
                case 11:
                    _type = REST;
                    break;
            }
        }

        private void PERCENT_LITERALS_BEGIN_action(RuleContext _localctx, int actionIndex)
        {
            switch (actionIndex)
            {
                case 1:
                    _lastDelimiter.Push(GetAlternativeDelimiter(_input.La(-1)));
                    break;
            }
        }

        private void OPEN_CURLY_BRACKET_action(RuleContext _localctx, int actionIndex)
        {
            switch (actionIndex)
            {
                case 12:
                    _type = REST;
                    break;
            }
        }

        private void INTERPOLATION_END_action(RuleContext _localctx, int actionIndex)
        {
            switch (actionIndex)
            {
                case 2:
                    PopMode();
                    if (_mode == 0)
                        Type = REST;
                    break;
            }
        }

        private void HEREDOCS_INTERPOLABLE_BEGIN_action(RuleContext _localctx, int actionIndex)
        {
            switch (actionIndex)
            {
                case 3:
                    CreateHereDocsNode(Text, true);
                    break;
                case 13:
                    _type = REST;
                    break;
            }
        }

        private void REST_action(RuleContext _localctx, int actionIndex)
        {
            switch (actionIndex)
            {
                case 4:
                    ProcessPendingHereDocs();
                    break;
            }
        }

        private void DOUBLE_QUOTES_INTERPOLATION_ATOM_action(RuleContext _localctx, int actionIndex)
        {
            switch (actionIndex)
            {
                case 5:
                    ProcessPendingHereDocs();
                    break;
            }
        }

        private void PERCENT_LITERALS_END_action(RuleContext _localctx, int actionIndex)
        {
            switch (actionIndex)
            {
                case 6:
                    _lastDelimiter.Pop();
                    break;
            }
        }

        private void PERCENT_LITERALS_INTERPOLATION_ATOM_action(RuleContext _localctx, int actionIndex)
        {
            switch (actionIndex)
            {
                case 7:
                    ProcessPendingHereDocs();
                    break;
            }
        }

        private void HEREDOCS_INTERPOLABLE_END_action(RuleContext _localctx, int actionIndex)
        {
            switch (actionIndex)
            {
                case 8:
                    _multipleHeredocs.Pop();
                    break;
            }
        }

        private void HEREDOCS_INTERPOLABLE_ATOM_action(RuleContext _localctx, int actionIndex)
        {
            switch (actionIndex)
            {
                case 9:
                    ProcessPendingHereDocs();
                    break;
            }
        }

        private void HEREDOCS_NON_INTERPOLABLE_END_action(RuleContext _localctx, int actionIndex)
        {
            switch (actionIndex)
            {
                case 10:
                    _multipleHeredocs.Pop();
                    break;
            }
        }

        public override bool Sempred(RuleContext _localctx, int ruleIndex, int predIndex)
        {
            switch (ruleIndex)
            {
                case 1: return NON_INTERPOLABLE_AND_REGEX_AND_COMMAND_PERCENT_LITERALS_sempred(_localctx, predIndex);
                case 3: return SL_COMMENT_sempred(_localctx, predIndex);
                case 4: return ML_COMMENT_sempred(_localctx, predIndex);
                case 5: return REG_EXPR_sempred(_localctx, predIndex);
                case 7: return PERCENT_LITERALS_BEGIN_sempred(_localctx, predIndex);
                case 19: return PERCENT_LITERALS_END_sempred(_localctx, predIndex);
                case 21: return PERCENT_LITERALS_INTERPOLATION_ATOM_sempred(_localctx, predIndex);
                case 22: return HEREDOCS_INTERPOLABLE_END_sempred(_localctx, predIndex);
                case 25: return HEREDOCS_NON_INTERPOLABLE_END_sempred(_localctx, predIndex);
                default: return true;
            }
        }

        private bool NON_INTERPOLABLE_AND_REGEX_AND_COMMAND_PERCENT_LITERALS_sempred(RuleContext _localctx, int predIndex)
        {
            switch (predIndex)
            {
                case 0:
                    return IsValidDelimiter(_input.La(1));
                case 1:
                    return GetDelimiterUpdated();
                case 2:
                    return !(_delimiter == _input.La(1));
                case 3:
                    return _delimiter == _input.La(1);
                default:
                    return true;
            }
        }

        private bool SL_COMMENT_sempred(RuleContext _localctx, int predIndex)
        {
            switch (predIndex)
            {
                case 4:
                    return CheckNewLineFollowing();
                default:
                    return true;
            }
        }

        private bool ML_COMMENT_sempred(RuleContext _localctx, int predIndex)
        {
            switch (predIndex)
            {
                case 5:
                    return Column == 0;
                case 6:
                    return Column == 0;
                default:
                    return true;
            }
        }

        private bool REG_EXPR_sempred(RuleContext _localctx, int predIndex)
        {
            switch (predIndex)
            {
                case 7:
                    return _input.La(1) != 47 && !(_input.La(1) == 42);
                default:
                    return true;
            }
        }

        private bool PERCENT_LITERALS_BEGIN_sempred(RuleContext _localctx, int predIndex)
        {
            switch (predIndex)
            {
                case 8:
                    return IsValidDelimiter(_input.La(1));
                default:
                    return true;
            }
        }

        private bool PERCENT_LITERALS_END_sempred(RuleContext _localctx, int predIndex)
        {
            switch (predIndex)
            {
                case 9:
                    return _lastDelimiter.Peek() == _input.La(1);
                default:
                    return true;
            }
        }

        private bool PERCENT_LITERALS_INTERPOLATION_ATOM_sempred(RuleContext _localctx, int predIndex)
        {
            switch (predIndex)
            {
                case 10:
                    return !(_lastDelimiter.Peek() == _input.La(1));
                default:
                    return true;
            }
        }

        private bool HEREDOCS_INTERPOLABLE_END_sempred(RuleContext _localctx, int predIndex)
        {
            switch (predIndex)
            {
                case 11:
                    return ShouldLeaveHereDocs();
                default:
                    return true;
            }
        }

        private bool HEREDOCS_NON_INTERPOLABLE_END_sempred(RuleContext _localctx, int predIndex)
        {
            switch (predIndex)
            {
                case 12:
                    return ShouldLeaveHereDocs();
                default:
                    return true;
            }
        }

        public static string[] modeNames = {
            "DEFAULT_MODE", "DOUBLE_QUOTES_INTERPOLATION",
            "PERCENT_LITERALS_INTERPOLATION",
            "HEREDOCS_INTERPOLABLE", "HEREDOCS_NON_INTERPOLABLE"
        };

        public static readonly string[] ruleNames = {
            "SINGLE_QUOTE_LITERAL", "NON_INTERPOLABLE_AND_REGEX_AND_COMMAND_PERCENT_LITERALS",
            "HEREDOCS_NON_INTERPOLABLE_BEGIN",
            "SL_COMMENT", "ML_COMMENT", "REG_EXPR",
            "DOUBLE_QUOTES_BEGIN", "PERCENT_LITERALS_BEGIN",
            "OPEN_CURLY_BRACKET", "INTERPOLATION_END",
            "HEREDOCS_INTERPOLABLE_BEGIN",
            "HEREDOCS_IDENTIFIER", "NEWLINE",
            "BEGIN_MULTILINE_COMMENT", "END_MULTILINE_COMMENT",
            "REST", "DOUBLE_QUOTES_END", "DOUBLE_QUOTES_INTERPOLATION_BEGIN",
            "DOUBLE_QUOTES_INTERPOLATION_ATOM",
            "PERCENT_LITERALS_END", "PERCENT_LITERALS_INTERPOLATION_BEGIN",
            "PERCENT_LITERALS_INTERPOLATION_ATOM",
            "HEREDOCS_INTERPOLABLE_END", "HEREDOCS_INTERPOLABLE_INTERPOLATION_BEGIN",
            "HEREDOCS_INTERPOLABLE_ATOM",
            "HEREDOCS_NON_INTERPOLABLE_END",
            "HEREDOCS_NON_INTERPOLABLE_ATOM"
        };

        private static readonly string[] _LiteralNames = {
            null, null, null, null, null,
            null, null, null, null, null,
            "'}'"
        };

        private static readonly string[] _SymbolicNames = {
            null, "SINGLE_QUOTE_LITERAL",
            "NON_INTERPOLABLE_AND_REGEX_AND_COMMAND_PERCENT_LITERALS",
            "HEREDOCS_NON_INTERPOLABLE_BEGIN",
            "SL_COMMENT", "ML_COMMENT",
            "REG_EXPR", "DOUBLE_QUOTES_BEGIN",
            "PERCENT_LITERALS_BEGIN", "OPEN_CURLY_BRACKET",
            "INTERPOLATION_END", "HEREDOCS_INTERPOLABLE_BEGIN",
            "REST", "DOUBLE_QUOTES_END",
            "DOUBLE_QUOTES_INTERPOLATION_BEGIN",
            "DOUBLE_QUOTES_INTERPOLATION_ATOM",
            "PERCENT_LITERALS_END", "PERCENT_LITERALS_INTERPOLATION_BEGIN",
            "PERCENT_LITERALS_INTERPOLATION_ATOM",
            "HEREDOCS_INTERPOLABLE_END",
            "HEREDOCS_INTERPOLABLE_INTERPOLATION_BEGIN",
            "HEREDOCS_INTERPOLABLE_ATOM",
            "HEREDOCS_NON_INTERPOLABLE_END",
            "HEREDOCS_NON_INTERPOLABLE_ATOM"
        };

        public static readonly IVocabulary DefaultVocabulary = new Vocabulary(_LiteralNames, _SymbolicNames);

        [Obsolete("Use Vocabulary instead.")]
        public static readonly string[] tokenNames = GenerateTokenNames(DefaultVocabulary, _SymbolicNames.Length);

        public static readonly string _serializedATN =
            "\u0003\uC91D\uCABA\u058D\uAFBA\u4F53\u0607\uEA8B\uC241" +
            "\u0002\u0019\u015a\b\u0001\b\u0001\b\u0001\b\u0001\b\u0001\u0004\u0002\t\u0002\u0004\u0003\t" +
            "\u0003\u0004\u0004\t\u0004\u0004\u0005\t\u0005\u0004\u0006\t\u0006\u0004\u0007\t\u0007\u0004\b\t" +
            "\b\u0004\t\t\t\u0004\n\t\n\u0004\v\t\v\u0004\f\t\f\u0004\r\t\r\u0004\u000E\t\u000E\u0004" +
            "\u000F\t\u000F\u0004\u0010\t\u0010\u0004\u0011\t\u0011\u0004\u0012\t\u0012\u0004\u0013\t\u0013\u0004" +
            "\u0014\t\u0014\u0004\u0015\t\u0015\u0004\u0016\t\u0016\u0004\u0017\t\u0017\u0004\u0018\t\u0018\u0003" +
            "\u0002\u0003\u0002\u0005\u0002:\n\u0002\u0003\u0002\u0003\u0002\u0003\u0002\u0003\u0002\u0007\u0002@" +
            "\n\u0002\f\u0002\u000E\u0002C\v\u0002\u0003\u0003\u0003\u0003\u0007\u0003G\n\u0003\f\u0003\u000E" +
            "\u0003J\v\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0005\u0003O\n\u0003\u0003\u0003\u0003\u0003\u0003" +
            "\u0003\u0005\u0003T\n\u0003\u0003\u0003\u0005\u0003W\n\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003" +
            "\u0003\u0003\u0003\u0003\u0003\u0005\u0003_\n\u0003\u0003\u0003\u0005\u0003b\n\u0003\u0005\u0003d\n" +
            "\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0005\u0003n\n\u0003" +
            "\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003" +
            "\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0005" +
            "\u0003\u0086\n\u0003\u0003\u0003\u0005\u0003\u0089\n\u0003\u0003\u0003\u0003\u0003\u0007\u0003\u008D" +
            "\n\u0003\f\u0003\u000E\u0003\u0090\v\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0003" +
            "\u0003\u0003\u0003\u0003\u0005\u0003\u009A\n\u0003\u0003\u0003\u0003\u0003\u0005\u0003\u009E\n\u0003" +
            "\u0003\u0003\u0003\u0003\u0003\u0003\u0003\u0007\u0003\u00A5\n\u0003\f\u0003\u000E\u0003\u00A8\v\u0003" +
            "\u0003\u0003\u0003\u0003\u0003\u0005\u0003\u00AC\n\u0003\u0003\u0003\u0003\u0003\u0003\u0004\u0003\u0004" +
            "\u0003\u0004\u0003\u0004\u0005\u0004\u00B4\n\u0004\u0003\u0005\u0003\u0005\u0003\u0005\u0005\u0005\u00B9" +
            "\n\u0005\u0003\u0005\u0003\u0005\u0003\u0005\u0003\u0006\u0003\u0006\u0003\u0006\u0003\u0006\u0005\u0006" +
            "\u00C2\n\u0006\u0003\u0006\u0003\u0006\u0003\u0006\u0003\u0007\u0003\u0007\u0005\u0007\u00C9\n\u0007" +
            "\u0003\b\u0003\b\u0003\t\u0003\t\u0003\t\u0003\t\u0005\t\u00D1\n\t\u0003\n\u0003\n\u0003\n" +
            "\u0003\n\u0006\n\u00D7\n\n\r\n\u000E\n\u00D8\u0003\n\u0003\n\u0003\v\u0003\v\u0003\v\u0003\f" +
            "\u0003\f\u0003\f\u0005\f\u00E3\n\f\u0003\r\u0003\r\u0003\r\u0003\r\u0005\r\u00E9\n\r\u0003" +
            "\u000E\u0003\u000E\u0003\u000E\u0003\u000E\u0003\u000E\u0003\u000F\u0003\u000F\u0003\u0010\u0003\u0010" +
            "\u0003\u0010\u0003\u0010\u0003\u0011\u0003\u0011\u0005\u0011\u00F9\n\u0011\u0003\u0012\u0003\u0012\u0003" +
            "\u0012\u0005\u0012\u00FE\n\u0012\u0003\u0012\u0003\u0012\u0003\u0012\u0003\u0012\u0007\u0012\u0104" +
            "\n\u0012\f\u0012\u000E\u0012\u0107\v\u0012\u0003\u0012\u0003\u0012\u0007\u0012\u010B\n\u0012" +
            "\f\u0012\u000E\u0012\u010E\v\u0012\u0003\u0012\u0005\u0012\u0111\n\u0012\u0003\u0012\u0003\u0012" +
            "\u0003\u0012\u0003\u0012\u0003\u0012\u0003\u0012\u0003\u0012\u0005\u0012\u011A\n\u0012\u0003\u0012" +
            "\u0003\u0012\u0005\u0012\u011E\n\u0012\u0005\u0012\u0120\n\u0012\u0003\u0013\u0003\u0013\u0003" +
            "\u0013\u0003\u0013\u0003\u0013\u0003\u0013\u0003\u0013\u0005\u0013\u0129\n\u0013\u0003\u0014\u0003" +
            "\u0014\u0005\u0014\u012D\n\u0014\u0003\u0014\u0003\u0014\u0007\u0014\u0131\n\u0014\f\u0014\u000E" +
            "\u0014\u0134\v\u0014\u0003\u0015\u0003\u0015\u0003\u0015\u0005\u0015\u0139\n\u0015\u0003\u0016" +
            "\u0006\u0016\u013C\n\u0016\r\u0016\u000E\u0016\u013D\u0003\u0017\u0003\u0017\u0003\u0017\u0003" +
            "\u0017\u0005\u0017\u0144\n\u0017\u0003\u0017\u0003\u0017\u0003\u0017\u0006\u0017\u0149\n\u0017" +
            "\r\u0017\u000E\u0017\u014A\u0003\u0017\u0003\u0017\u0003\u0018\u0006\u0018\u0150\n\u0018\r\u0018" +
            "\u000E\u0018\u0151\u0003\u0018\u0003\u0018\u0005\u0018\u0156\n\u0018\u0003\u0018\u0003\u0018\u0003" +
            "\u014A\u0002\u0002\u0019\u0006\u0002\u0003\b\u0002\u0004\n\u0002\u0005\f\u0002\u0006\u000E\u0002" +
            "\u0007\u0010\u0002\b\u0012\u0002\t\u0014\u0002\n\u0016\u0002\v\u0018\u0002\f\u001A\u0002\r\u001C" +
            "\u0002\u000E\u001E\u0002\u000F \u0002\u0002\"\u0002\u0002$\u0002\u0010&\u0002\u0002(\u0002\u0011*\u0002" +
            "\u0012,\u0002\u0013.\u0002\u0014\u0006\u0002\u0003\u0004\u0005\u0007\b\u000E\u0002##&\'**..33[" +
            "[^^``~~\u000E\u0002\v\f\u000F\u000F\"\"**??^^~~\u0002\u0181\u0002\u0006\u0003\u0002\u0002" +
            "\u0002\u0002\b\u0003\u0002\u0002\u0002\u0002\n\u0003\u0002\u0002\u0002\u0002\f\u0003\u0002\u0002\u0002" +
            "\u0002\u000E\u0003\u0002\u0002\u0002\u0002\u0010\u0003\u0002\u0002\u0002\u0002\u0012\u0003\u0002\u0002" +
            "\u0002\u0002\u0014\u0003\u0002\u0002\u0002\u0002\u0016\u0003\u0002\u0002\u0002\u0002\u0018\u0003\u0002" +
            "\u0002\u0002\u0002\u001A\u0003\u0002\u0002\u0002\u0002\u001C\u0003\u0002\u0002\u0002\u0002\u001E\u0003" +
            "\u0002\u0002\u0002\u0003$\u0003\u0002\u0002\u0002\u0003&\u0003\u0002\u0002\u0002\u0003(\u0003\u0002\u0002" +
            "\u0002\u0003*\u0003\u0002\u0002\u0002\u0003,\u0003\u0002\u0002\u0002\u0003.\u0003\u0002\u0002\u0002" +
            "\u00069\u0003\u0002\u0002\u0002\b\u0063\u0003\u0002\u0002\u0002\n\u0085\u0003\u0002\u0002\u0002\f\u009F" +
            "\u0003\u0002\u0002\u0002\u000E\u00B1\u0003\u0002\u0002\u0002\u0010\u00B8\u0003\u0002\u0002\u0002\u0012" +
            "\u00BD\u0003\u0002\u0002\u0002\u0014\u00C6\u0003\u0002\u0002\u0002\u0016\u00CA\u0003\u0002\u0002\u0002" +
            "\u0018\u00CC\u0003\u0002\u0002\u0002\u001A\u00D2\u0003\u0002\u0002\u0002\u001C\u00DC\u0003\u0002\u0002" +
            "\u0002\u001E\u00E2\u0003\u0002\u0002\u0002 \u00E8\u0003\u0002\u0002\u0002\"\u00EA\u0003\u0002\u0002" +
            "\u0002$\u00EF\u0003\u0002\u0002\u0002&\u00F8\u0003\u0002\u0002\u0002(\u0128\u0003\u0002\u0002\u0002" +
            "*\u0132\u0003\u0002\u0002\u0002,\u0138\u0003\u0002\u0002\u0002.\u013B\u0003\u0002\u0002\u0002" +
            "0:\u0005\u0016\t\u000220\u0007^\u0002\u000220\u0007)\u0002\u000230\u0002\u000240\u0007)\u0002\u0002" +
            "53\u0003\u0002\u0002\u000250\u0003\u0002\u0002\u0002542\u0003\u0002\u0002\u00025A\u0003\u0002\u0002" +
            "\u00026@\u0005\u0016\t\u000270\u0007^\u0002\u000270\u0007)\u0002\u000280\n\u0002\u0002\u00029" +
            "6\u0003\u0002\u0002\u00029" + "2\u0003\u0002\u0002\u0002:@\u0003\u0002\u0002\u0002;@\u0002\u0002\u0002" +
            "<@\u0002\u0002\u0002=@\u0002\u0002\u0002>@\n\u0003\u0002\u000210\u0003\u0002\u0002\u00022\u0003\u0002" +
            "\u0002\u0002;\u0003\u0002\u0002\u0002<\u0003\u0002\u0002\u0002=\u0003\u0002\u0002\u0002>\u0003\u0002" +
            "\u0002\u0002?-\u0003\u0002\u0002\u0002@C\u0003\u0002\u0002\u0002A?\u0003\u0002\u0002\u0002AB\u0003" +
            "\u0002\u0002\u0002BD\u0003\u0002\u0002\u0002CA\u0003\u0002\u0002\u0002D+\u0003\u0002\u0002\u0002E" +
            "H\b\u0002\u0002\u0002FG\t\u0002\u0002\u0002GI\u0002\u0002\u0002HF\u0003\u0002\u0002\u0002HI\u0003" +
            "\u0002\u0002\u0002IJ\u0003\u0002\u0002\u0002JS\u0005$\u0010\u0002KN\b\u0002\u0002\u0002LM\t\u0002" +
            "\u0002\u0002MO\u0002\u0002\u0002NL\u0003\u0002\u0002\u0002NO\u0003\u0002\u0002\u0002OP\u0003\u0002" +
            "\u0002\u0002PQ\u0005$\u0010\u0002QR\u0005\u0002\u0002\u0002RT\u0003\u0002\u0002\u0002SK\u0003\u0002" +
            "\u0002\u0002ST\u0003\u0002\u0002\u0002Tc\u0003\u0002\u0002\u0002UW\t\u0002\u0002\u0002VU\u0003\u0002" +
            "\u0002\u0002VW\u0003\u0002\u0002\u0002WX\u0003\u0002\u0002\u0002XY\u0007)\u0002\u0002YZ\u0005$\u0010" +
            "\u0002Z[\u0007)\u0002\u0002[d\u0003\u0002\u0002\u0002\\^\u0007=\u0002\u0002]_\t\u0004\u0002\u0002" +
            "^]\u0003\u0002\u0002\u0002^_\u0003\u0002\u0002\u0002_a\u0003\u0002\u0002\u0002`b\u00053\u0019\u0002" +
            "a`\u0003\u0002\u0002\u0002ab\u0003\u0002\u0002\u0002bd\u0003\u0002\u0002\u0002cE\u0003\u0002\u0002" +
            "\u0002cV\u0003\u0002\u0002\u0002c\\\u0003\u0002\u0002\u0002d-\u0003\u0002\u0002\u0002ef\u0007f\u0002" +
            "\u0002fg\u0007q\u0002\u0002gh\u0007f\u0002\u0002hi\u0007g\u0002\u0002i\u0086\u0007h\u0002\u0002" +
            "jk\u0007h\u0002\u0002kl\u0007w\u0002\u0002ln\u0007p\u0002\u0002mj\u0003\u0002\u0002\u0002mn\u0003" +
            "\u0002\u0002\u0002no\u0003\u0002\u0002\u0002op\u0007e\u0002\u0002pq\u0007j\u0002\u0002qr\u0007c" +
            "\u0002\u0002rs\u0007p\u0002\u0002st\u0007f\u0002\u0002tu\u0007n\u0002\u0002u\u0086\u0007g\u0002" +
            "\u0002vw\u0007e\u0002\u0002wx\u0007t\u0002\u0002xy\u0007g\u0002\u0002yz\u0007r\u0002\u0002z{\u0007" +
            "q\u0002\u0002{|\u0007t\u0002\u0002|}\u0007v\u0002\u0002}~\u0007k\u0002\u0002~\u007F\u0007c\u0002" +
            "\u0002\u007F\u0080\u0007n\u0002\u0002\u0080\u0081\u0007f\u0002\u0002\u0081\u0082\u0007g\u0002\u0002" +
            "\u0082\u0083\u0007h\u0002\u0002\u0083\u0084\u0003\u0002\u0002\u0002\u0084\u0086\b\u0003\u0003\u0002" +
            "\u0085e\u0003\u0002\u0002\u0002\u0085m\u0003\u0002\u0002\u0002\u0085v\u0003\u0002\u0002\u0002\u0086" +
            "\u009D\u0003\u0002\u0002\u0002\u0087\u0089\t\u0005\u0002\u0002\u0088\u0087\u0003\u0002\u0002\u0002\u0088" +
            "\u0089\u0003\u0002\u0002\u0002\u0089\u008A\u0003\u0002\u0002\u0002\u008A\u008E\u0007>\u0002\u0002\u008B" +
            "\u008D\n\u0003\u0002\u0002\u008C\u008B\u0003\u0002\u0002\u0002\u008D\u0090\u0003\u0002\u0002\u0002\u008E" +
            "\u008C\u0003\u0002\u0002\u0002\u008E\u008F\u0003\u0002\u0002\u0002\u008F\u0091\u0003\u0002\u0002\u0002" +
            "\u0090\u008E\u0003\u0002\u0002\u0002\u0091\u009E\u0007>\u0002\u0002\u0092\u0093\u0007#\u0002\u0002\u0093" +
            "\u009E\u0007#\u0002\u0002\u0094\u0095\u0007?\u0002\u0002\u0095\u009E\u0007?\u0002\u0002\u0096\u0097\u0007" +
            "?\u0002\u0002\u0097\u0099\t\u0006\u0002\u0002\u0098\u009A\t\u0003\u0002\u0002\u0099\u0098\u0003\u0002" +
            "\u0002\u0002\u0099\u009A\u0003\u0002\u0002\u0002\u009A\u009B\u0003\u0002\u0002\u0002\u009B\u009E\u0007" +
            "?\u0002\u0002\u009C\u009E\t\u0006\u0002\u0002\u009D\u0088\u0003\u0002\u0002\u0002\u009D\u0092\u0003" +
            "\u0002\u0002\u0002\u009D\u0094\u0003\u0002\u0002\u0002\u009D\u0096\u0003\u0002\u0002\u0002\u009D\u009C" +
            "\u0003\u0002\u0002\u0002\u009E\u00AB\u0003\u0002\u0002\u0002\u009F\u00A0\t\u0002\u0002\u0002\u00A0\u00A1" +
            "\u0002\u0002\u0002\u00A1\u00A2\u0005$\u0010\u0002\u00A2\u00A6\u0007@\u0002\u0002\u00A3\u00A5\n\u0003" +
            "\u0002\u0002\u00A4\u00A3\u0003\u0002\u0002\u0002\u00A5\u00A8\u0003\u0002\u0002\u0002\u00A6\u00A4\u0003" +
            "\u0002\u0002\u0002\u00A6\u00A7\u0003\u0002\u0002\u0002\u00A7\u00A9\u0003\u0002\u0002\u0002\u00A8\u00A6" +
            "\u0003\u0002\u0002\u0002\u00A9\u00AA\u0007@\u0002\u0002\u00AA\u00AC\b\u0012\u0004\u0002\u00AB\u009F" +
            "\u0003\u0002\u0002\u0002\u00AB\u00AC\u0003\u0002\u0002\u0002\u00AC\u00AD\u0003\u0002\u0002\u0002\u00AD" +
            "\u00AE\u0005\u0002\u0002\u0002\u00AE\u00AF\b\u0012\u0005\u0002\u00AF/\u0003\u0002\u0002\u0002\u00B0\u00B3" +
            "\u0005*\u0014\u0002\u00B1\u00B2\n\u0007\u0002\u0002\u00B2\u00B4\b\u0013\u0006\u0002\u00B3\u00B1\u0003" +
            "\u0002\u0002\u0002\u00B3\u00B4\u0003\u0002\u0002\u0002\u00B41\u0003\u0002\u0002\u0002\u00B5\u00B6\u0007" +
            "^\u0002\u0002\u00B6\u00B9\t\b\u0002\u0002\u00B7\u00B9\t\t\u0002\u0002\u00B8\u00B5\u0003\u0002\u0002" +
            "\u0002\u00B8\u00B7\u0003\u0002\u0002\u0002\u00B9\u00BA\u0003\u0002\u0002\u0002\u00BA\u00BB\u0005\u0002" +
            "\u0002\u0002\u00BB\u00BC\b\u0014\u0007\u0002\u00BC3\u0003\u0002\u0002\u0002\u00BD\u00BE\t\n\u0002" +
            "\u0002\u00BE\u00C1\u0007}\u0002\u0002\u00BF\u00C0\u0007\u007F\u0002\u0002\u00C0\u00C2\u0006\u0017\u0002" +
            "\u0002\u00C1\u00BF\u0003\u0002\u0002\u0002\u00C1\u00C2\u0003\u0002\u0002\u0002\u00C2\u00C3\u0003\u0002" +
            "\u0002\u0002\u00C3\u00C4\u0005\u0002\u0002\u0002\u00C4\u00C5\b\u0015\b\u0002\u00C55\u0003\u0002\u0002" +
            "\u0002\u00C6\u00C8\u0005 \u0010\u0002\u00C7\u00C9\t\u0002\u0002\u0002\u00C8\u00C7\u0003\u0002\u0002" +
            "\u0002\u00C8\u00C9\u0003\u0002\u0002\u0002\u00C97\u0003\u0002\u0002\u0002\u00CA\u00CB\t\u0002\u0002" +
            "\u0002\u00CB9\u0003\u0002\u0002\u0002\u00CC\u00D0\u0005$\u0010\u0002\u00CD\u00CE\t\u0002\u0002\u0002" +
            "\u00CE\u00D1\b\u0018\t\u0002\u00CF\u00D1\u0002\u0002\u0002\u00D0\u00CD\u0003\u0002\u0002\u0002\u00D0" +
            "\u00CF\u0003\u0002\u0002\u0002\u00D1;\u0003\u0002\u0002\u0002\u00D2\u00D3\u0007>\u0002\u0002\u00D3\u00D4" +
            "\u0007/\u0002\u0002\u00D4\u00D6\u0003\u0002\u0002\u0002\u00D5\u00D7\u0005*\u0014\u0002\u00D6\u00D5\u0003" +
            "\u0002\u0002\u0002\u00D7\u00D8\u0003\u0002\u0002\u0002\u00D8\u00D6\u0003\u0002\u0002\u0002\u00D8\u00D9" +
            "\u0003\u0002\u0002\u0002\u00D9\u00DA\u0003\u0002\u0002\u0002\u00DA\u00DB\t\u0002\u0002\u0002\u00DB=" +
            "\u0003\u0002\u0002\u0002\u00DC\u00DD\u0007/\u0002\u0002\u00DD\u00DE\u0005$\u0010\u0002\u00DE\u00DF\b" +
            "\u001B\n\u0002\u00DF\u00E0\b\u001B\u0004\u0002\u00E0?\u0003\u0002\u0002\u0002\u00E1\u00E3\t\u0002" +
            "\u0002\u0002\u00E2\u00E1\u0003\u0002\u0002\u0002\u00E2\u00E3\u0003\u0002\u0002\u0002\u00E3\u00E4\u0003" +
            "\u0002\u0002\u0002\u00E4\u00E5\u0005$\u0010\u0002\u00E5\u00E6\u0005:\u001C\u0002\u00E6\u00E8\b\u001C" +
            "\v\u0002\u00E7\u00E9\u0005\u0002\u0002\u0002\u00E8\u00E7\u0003\u0002\u0002\u0002\u00E8\u00E9\u0003\u0002" +
            "\u0002\u0002\u00E9A\u0003\u0002\u0002\u0002\u00EA\u00EB\t\u0004\u0002\u0002\u00EB\u00EC\u0005@\u001E" +
            "\u0002\u00EC\u00ED\u0005$\u0010\u0002\u00ED\u00EE\b\u001D\f\u0002\u00EEC\u0003\u0002\u0002\u0002\u00EF" +
            "\u00F0\b\u001E\r\u0002\u00F0\u00F1\u0005.\u0013\u0002\u00F1\u00F2\u0003\u0002\u0002\u0002\u00F2\u00F3" +
            "\b\u001E\u0002\u0002\u00F3E\u0003\u0002\u0002\u0002\u00F4\u00F9\u0005<\u001D\u0002\u00F5\u00F9\u0007" +
            "%\u0002\u0002\u00F6\u00F7\u0007%\u0002\u0002\u00F7\u00F9\u0006\"\u0003\u0002\u00F8\u00F4\u0003\u0002" +
            "\u0002\u0002\u00F8\u00F5\u0003\u0002\u0002\u0002\u00F8\u00F6\u0003\u0002\u0002\u0002\u00F9\u0011f\u0002" +
            "\u0003\u0002\b\u0004\u0002\u0002\u0004\u0003\u0002\u0007\u0003\u0002\t\u0004\u0002\u0007\u0004\u0002" +
            "\u0007\u0005\u0002\u0007\u0006\u0002\u0007\u0007\u0002\u0007\b\u0002\u0002\u0006\u0002\u0007\u0002\u0002" +
            "\u0005\u0002\u0002\n\u0003\u0002\u0006\u0002\u0002\u0007\u0002\u0002\f\u0002\u0002\f\u0003\u0002\n" +
            "\u0002\u0002\t\u0003\u0002\b\u0002\u0002\u0005\b\u0002\b\u0002";

        public static readonly ATN _ATN = new ATNDeserializer().Deserialize(_serializedATN.ToCharArray());

        public class HereDocsStackNode
        {
            public string HereDocsValue { get; set; }

            public bool AllowsClosingIndentation { get; set; }

            public bool AllowsInterpolation { get; set; }
        }
    }
}
