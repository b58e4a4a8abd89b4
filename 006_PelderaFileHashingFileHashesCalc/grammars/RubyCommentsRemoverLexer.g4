// Regenerate: java -jar antlr4-csharp-4.6.6-complete.jar (tools/ of NuGet Antlr4.CodeGenerator 4.6.6) -Dlanguage=CSharp_v4_5 -package Peldera.FileHashing.FileHashesCalculator.CommentsRemover.RubyCommentsRemover -o <tmp> RubyCommentsRemoverLexer.g4 RubyCommentsRemoverParser.g4, then copy only _serializedATN into src/CommentsRemover/RubyCommentsRemover/RubyCommentsRemoverLexer.cs (its action case labels follow this grammar's action order).
lexer grammar RubyCommentsRemoverLexer;

@lexer::header {
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
}

@lexer::members {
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

        public class HereDocsStackNode
        {
            public string HereDocsValue { get; set; }

            public bool AllowsClosingIndentation { get; set; }

            public bool AllowsInterpolation { get; set; }
        }
}

// Strings, literals and comments of the default mode. Heredoc openings, '{' and a '}' that closes a
// block are passed to the parser as REST.

SINGLE_QUOTE_LITERAL
    : '\'' ( '\\' . | ~['\\] )* '\''
    ;

// %q %w %i %s %r %x literals: no interpolation is looked into; the delimiter is kept in _delimiter.
NON_INTERPOLABLE_AND_REGEX_AND_COMMAND_PERCENT_LITERALS
    : '%' [qwisrx] {IsValidDelimiter(_input.La(1))}? ~[ \t\r\n] {GetDelimiterUpdated()}?
      // one level of brackets nested inside, e.g. %r{a{2}} or %w(a (b))
      ( '\\' . | ( '(' ( '\\' . | ~[()\\] )* ')' | '[' ( '\\' . | ~[[\]\\] )* ']' | '{' ( '\\' . | ~[{}\\] )* '}' | '<' ( '\\' . | ~[<>\\] )* '>' ) | {!(_delimiter == _input.La(1))}? ~'\\' )*
      {_delimiter == _input.La(1)}? . [a-z]*
    ;

HEREDOCS_NON_INTERPOLABLE_BEGIN
    : '<<' [\-~]? '\'' HEREDOCS_IDENTIFIER '\'' {CreateHereDocsNode(Text, false);} {_type = REST;}
    ;

SL_COMMENT
    : '#' ~[\r\n]* {CheckNewLineFollowing()}?
    ;

ML_COMMENT
    : {Column == 0}? BEGIN_MULTILINE_COMMENT .*? {Column == 0}? END_MULTILINE_COMMENT
    ;

REG_EXPR
    : '/' {_input.La(1) != 47 && !(_input.La(1) == 42)}? ( '\\' . | ~[/\\\r\n] )+ '/' [a-z]*
    ;

DOUBLE_QUOTES_BEGIN
    : '"' -> pushMode(DOUBLE_QUOTES_INTERPOLATION)
    ;

// %Q %W %I and bare % literals: interpolation inside is parsed; the closing delimiter is stacked.
PERCENT_LITERALS_BEGIN
    : '%' [QWI]? {IsValidDelimiter(_input.La(1))}? ~[ \t\r\n] {_lastDelimiter.Push(GetAlternativeDelimiter(_input.La(-1)));} -> pushMode(PERCENT_LITERALS_INTERPOLATION)
    ;

OPEN_CURLY_BRACKET
    : '{' {_type = REST;} -> pushMode(DEFAULT_MODE)
    ;

// Ends an interpolation, or (back in the default mode) a block opened by OPEN_CURLY_BRACKET.
INTERPOLATION_END
    : '}' {PopMode();
                    if (_mode == 0)
                        Type = REST;}
    ;

HEREDOCS_INTERPOLABLE_BEGIN
    : '<<' ( [\-~]? '"' HEREDOCS_IDENTIFIER '"' | [\-~] HEREDOCS_IDENTIFIER | [A-Z] [a-zA-Z0-9_]* ) {CreateHereDocsNode(Text, true);} {_type = REST;}
    ;

fragment HEREDOCS_IDENTIFIER
    : [a-zA-Z_] [a-zA-Z0-9_]*
    ;

fragment NEWLINE
    : '\r'? '\n'
    | '\r'
    ;

fragment BEGIN_MULTILINE_COMMENT
    : '=begin' ( [ \t] ~[\r\n]* )? NEWLINE
    ;

fragment END_MULTILINE_COMMENT
    : '=end' ( [ \t] ~[\r\n]* )?
    ;

// A line end starts the bodies of the heredocs opened on that line. '$' takes the next character
// along, so globals such as $' and $" open no string.
REST
    : NEWLINE {ProcessPendingHereDocs();}
    | '$' ~[\r\n]
    | .
    ;

mode DOUBLE_QUOTES_INTERPOLATION;

DOUBLE_QUOTES_END
    : '"' -> popMode
    ;

DOUBLE_QUOTES_INTERPOLATION_BEGIN
    : '#{' -> pushMode(DEFAULT_MODE)
    ;

DOUBLE_QUOTES_INTERPOLATION_ATOM
    : NEWLINE {ProcessPendingHereDocs();}
    | ( '\\' . | ~["\\#\r\n] )+
    | '#'
    ;

mode PERCENT_LITERALS_INTERPOLATION;

PERCENT_LITERALS_END
    : {_lastDelimiter.Peek() == _input.La(1)}? . {_lastDelimiter.Pop();} -> popMode
    ;

PERCENT_LITERALS_INTERPOLATION_BEGIN
    : '#{' -> pushMode(DEFAULT_MODE)
    ;

PERCENT_LITERALS_INTERPOLATION_ATOM
    : NEWLINE {ProcessPendingHereDocs();}
    | '\\' .
    | ( '(' ( '\\' . | ~[()\\] )* ')' | '[' ( '\\' . | ~[[\]\\] )* ']' | '{' ( '\\' . | ~[{}\\] )* '}' | '<' ( '\\' . | ~[<>\\] )* '>' )
    | {!(_lastDelimiter.Peek() == _input.La(1))}? ~[\\\r\n]
    ;

mode HEREDOCS_INTERPOLABLE;

HEREDOCS_INTERPOLABLE_END
    : {ShouldLeaveHereDocs()}? [ \t]* HEREDOCS_IDENTIFIER [ \t]* {_multipleHeredocs.Pop();} -> popMode
    ;

HEREDOCS_INTERPOLABLE_INTERPOLATION_BEGIN
    : '#{' -> pushMode(DEFAULT_MODE)
    ;

HEREDOCS_INTERPOLABLE_ATOM
    : NEWLINE {ProcessPendingHereDocs();}
    | ( '\\' . | ~[\\#\r\n] )+
    | '#'
    ;

mode HEREDOCS_NON_INTERPOLABLE;

HEREDOCS_NON_INTERPOLABLE_END
    : {ShouldLeaveHereDocs()}? [ \t]* HEREDOCS_IDENTIFIER [ \t]* {_multipleHeredocs.Pop();} -> popMode
    ;

HEREDOCS_NON_INTERPOLABLE_ATOM
    : NEWLINE
    | ~[\r\n]+
    ;
