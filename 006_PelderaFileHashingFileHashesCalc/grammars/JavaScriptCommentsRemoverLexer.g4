// Regenerate: java -jar antlr4-csharp-4.6.6-complete.jar (tools/ of NuGet Antlr4.CodeGenerator 4.6.6) -Dlanguage=CSharp_v4_5 -package Peldera.FileHashing.FileHashesCalculator.CommentsRemover.JavaScriptCommentsRemover -o <tmp> JavaScriptCommentsRemoverLexer.g4 JavaScriptCommentsRemoverParser.g4, then replace src/CommentsRemover/JavaScriptCommentsRemover/JavaScriptCommentsRemoverLexer.cs with the generated file.
lexer grammar JavaScriptCommentsRemoverLexer;

@lexer::header {using System;}

@lexer::members {
    // Last token that is neither whitespace nor a comment; decides whether '/' starts a regular
    // expression and whether '<' starts an HTML (JSX) element.
    private IToken _lastToken;

    private static readonly string[] KeywordsBeforeExpression =
    {
        "return", "typeof", "instanceof", "in", "of", "new", "delete", "void", "throw", "case", "do", "else", "yield", "await"
    };

    public override IToken NextToken()
    {
        var result = base.NextToken();
        if (result.Type != SL_COMMENT && result.Type != ML_COMMENT && !(result.Type == REST && string.IsNullOrWhiteSpace(result.Text)))
        {
            _lastToken = result;
        }

        return result;
    }

    private bool IsInPlaceholder() => _modeStack.Count > 0 && _modeStack[_modeStack.Count - 1] == TEMPLATE_STRING;

    private bool IsExpressionStart()
    {
        if (_lastToken == null)
        {
            return true;
        }

        switch (_lastToken.Type)
        {
            case IDENTIFIER:
                return Array.IndexOf(KeywordsBeforeExpression, _lastToken.Text) >= 0;
            case REST:
                var c = _lastToken.Text[0];
                return !(char.IsLetterOrDigit(c) || c == ')' || c == ']' || c == '}' || c == '_' || c == '$');
            default:
                return false;
        }
    }
}

// '}' closing a template string placeholder (${ ... }) returns to the template string.
PLACEHOLDER_END
    : {IsInPlaceholder()}? '}' -> popMode
    ;

STRING_LITERAL
    : '"' ( ~["\\\r\n] | '\\' . )* '"'
    | '\'' ( ~['\\\r\n] | '\\' . )* '\''
    ;

SL_COMMENT
    : '//' ~[\r\n\u2028\u2029]*
    ;

ML_COMMENT
    : '/*' .*? '*/'
    ;

REG_EXPR
    : {IsExpressionStart()}? '/' REGEX_FIRST_CHAR REGEX_CHAR* '/' [a-zA-Z]*
    ;

IDENTIFIER
    : IDENTIFIER_START IDENTIFIER_PART*
    ;

BACKTICK
    : '`' -> pushMode(TEMPLATE_STRING)
    ;

HTML_START
    : {IsExpressionStart()}? '<' ( HTML_TAG_NAME HTML_ATTRIBUTES )? '>' -> pushMode(HTML)
    ;

// Braces nest through the mode stack, so the '}' of a placeholder is told from a block's '}'.
REST
    : '{' {PushMode(DefaultMode);}
    | {_modeStack.Count > 0}? '}' {PopMode();}
    | .
    ;

fragment IDENTIFIER_START
    : [a-zA-Z_$]
    | [\u0080-\uFFFE]
    ;

fragment IDENTIFIER_PART
    : IDENTIFIER_START
    | [0-9]
    ;

fragment REGEX_FIRST_CHAR
    : ~[*\r\n\\/[]
    | REGEX_BACKSLASH_SEQUENCE
    | REGEX_CLASS
    ;

fragment REGEX_CHAR
    : ~[\r\n\\/[]
    | REGEX_BACKSLASH_SEQUENCE
    | REGEX_CLASS
    ;

fragment REGEX_CLASS
    : '[' ( ~[\r\n\]\\] | REGEX_BACKSLASH_SEQUENCE )* ']'
    ;

fragment REGEX_BACKSLASH_SEQUENCE
    : '\\' ~[\r\n]
    ;

fragment HTML_TAG_NAME
    : [a-zA-Z] [a-zA-Z0-9_.:\-]*
    ;

fragment HTML_ATTRIBUTES
    : ( ~[<>{}"'/] | HTML_QUOTED | HTML_ATTRIBUTE_BRACES )*
    ;

fragment HTML_QUOTED
    : '"' ~'"'* '"'
    | '\'' ~'\''* '\''
    ;

fragment HTML_ATTRIBUTE_BRACES
    : '{' ( ~[{}"'] | HTML_QUOTED | HTML_ATTRIBUTE_BRACES )* '}'
    ;

mode TEMPLATE_STRING;

BACKTICKINSIDE
    : '`' -> popMode
    ;

PLACEHOLDER_START
    : '${' -> pushMode(DEFAULT_MODE)
    ;

TEMPLATE_LITERAL_ATOM
    : ~[`\\$]+
    | '\\' .
    | '$'
    ;

mode HTML;

HTML_START_TAG
    : '<' ( HTML_TAG_NAME HTML_ATTRIBUTES )? '>' -> pushMode(HTML)
    ;

HTML_END_TAG
    : '</' HTML_TAG_NAME? [ \t\r\n]* '>' -> popMode
    ;

HTML_BRACKETS_START
    : '{' -> pushMode(HTML_BRACKETS)
    ;

// Self-closing elements and text between tags.
HTML_REST
    : '<' HTML_TAG_NAME HTML_ATTRIBUTES '/' [ \t\r\n]* '>'
    | ~[<{]+
    | '<'
    ;

mode HTML_BRACKETS;

HTML_HTMLBRACKETS_START
    : '{' -> pushMode(HTML_BRACKETS)
    ;

HTML_HTMLBRACKETS_END
    : '}' -> popMode
    ;

HTML_HTMLBRACKETS_SL_COMMENT
    : '//' ~[\r\n\u2028\u2029]*
    ;

HTML_HTMLBRACKETS_ML_COMMENT
    : '/*' .*? '*/'
    ;

HTML_HTMLBRACKETS_REST
    : '"' ( ~["\\\r\n] | '\\' . )* '"'
    | '\'' ( ~['\\\r\n] | '\\' . )* '\''
    | '`' ( ~[`\\] | '\\' . )* '`'
    | ~[{}]
    ;
