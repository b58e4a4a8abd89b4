// Regenerate: java -jar antlr4-csharp-4.6.6-complete.jar (tools/ of NuGet Antlr4.CodeGenerator 4.6.6) -Dlanguage=CSharp_v4_5 -package Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PhpCommentsRemover -o <tmp> PhpCommentsRemoverLexer.g4 PhpCommentsRemoverParser.g4, then copy only _serializedATN into src/CommentsRemover/PhpCommentsRemover/PhpCommentsRemoverLexer.cs.
lexer grammar PhpCommentsRemoverLexer;

@lexer::members {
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
	private readonly Regex _heredocsCharactersRegex = new Regex("[<\"',;)]+", RegexOptions.Compiled);
}

// Text outside the PHP tags.
PHP_START
	: ( '<?' [pP][hH][pP] | '<?=' ) -> pushMode(PHPMODE)
	;

REST
	: ~'<'+
	| '<'
	;

mode PHPMODE;

// A newline right after the closing tag belongs to it, as in PHP.
PHP_END
	: '?>' NEWLINE? -> popMode
	;

ML_COMMENT
	: '/*' .*? '*/'
	;

// One-line comments end at the line end or at the closing tag, whichever comes first.
SL_COMMENT
	: '//' ( ~[\r\n?] | '?' ~[>\r\n] )* ( '?' NEWLINE )?
	;

// '#[' starts an attribute, not a comment (see PHP_REST).
SHELL_STYLE_COMMENT
	: '#' ( ( ~[[\r\n?] | '?' ~[>\r\n] ) ( ~[\r\n?] | '?' ~[>\r\n] )* )? ( '?' NEWLINE )?
	;

BACK_QUOTE_STRING
	: '`' ( '\\' . | ~[`\\] )* '`'
	;

SINGLE_QUOTE_STRING
	: '\'' ( '\\' . | ~['\\] )* '\''
	;

DOUBLE_QUOTE
	: '"' {SetIsInInterpolationString(true);} -> pushMode(INTERPOLATIONSTRINGMODE)
	;

// '}' closing a {$ ... } interpolation.
CURLY_END
	: {IsInInterpolationString()}? '}' -> popMode
	;

NOWDOC_START
	: '<<<' Whitespace* '\'' NameString '\'' {SaveDocIdentifier(Text);} -> pushMode(NOWDOCMODE)
	;

HEREDOC_START
	: '<<<' Whitespace* ( NameString | '"' NameString '"' ) {SaveDocIdentifier(Text);} -> pushMode(HEREDOCMODE)
	;

PHP_REST
	: [a-zA-Z0-9_\u0080-\uFFFF]+
	| '#['
	| .
	;

mode INTERPOLATIONSTRINGMODE;

CURLY_DOLLAR
	: '{$' -> pushMode(PHPMODE)
	;

DOUBLE_QUOTEININTERPOLATION
	: '"' {SetIsInInterpolationString(false);} -> popMode
	;

// A {$ ... } closed on the same line is kept whole, so quotes inside it do not reset the
// interpolation flag (CURLY_DOLLAR still opens the ones that span lines).
INTERPOLATIONSTRING_REST
	: ( '\\' . | ~["\\{] )+
	| '{$' ~[}\r\n]* '}'
	| '{'
	;

mode HEREDOCMODE;

// The closing identifier, alone at the start of a line (it may be indented).
HEREDOC_END
	: {Column == 0}? Whitespace* NameString {SameDocIdentifier(Text)}? -> popMode
	;

HEREDOC_CURLY_DOLLAR
	: '{$' {SetIsInInterpolationString(true);} -> pushMode(PHPMODE)
	;

// As in strings, a {$ ... } closed on the same line is kept whole and leaves the flag alone.
HEREDOC_REST
	: [a-zA-Z0-9_\u0080-\uFFFF]+
	| '{$' ~[}\r\n]* '}'
	| ~[a-zA-Z0-9_\u0080-\uFFFF{\\\r\n]+
	| '\\' .
	| '{'
	| NEWLINE
	;

mode NOWDOCMODE;

NOWDOC_END
	: {Column == 0}? Whitespace* NameString {SameDocIdentifier(Text)}? -> popMode
	;

NOWDOC_REST
	: [a-zA-Z0-9_\u0080-\uFFFF]+
	| ~[a-zA-Z0-9_\u0080-\uFFFF\r\n]+
	| NEWLINE
	;

fragment NameString
	: [a-zA-Z_\u0080-\uFFFF] [a-zA-Z0-9_\u0080-\uFFFF]*
	;

fragment Whitespace
	: [ \t]
	;

fragment NEWLINE
	: '\r'? '\n'
	| '\r'
	;
