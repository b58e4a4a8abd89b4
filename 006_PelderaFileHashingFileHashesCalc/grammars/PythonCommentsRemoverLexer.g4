// Regenerate: java -jar antlr4-csharp-4.6.6-complete.jar (tools/ of NuGet Antlr4.CodeGenerator 4.6.6) -Dlanguage=CSharp_v4_5 -package Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PythonCommentsRemover -o <tmp> PythonCommentsRemoverLexer.g4 PythonCommentsRemoverParser.g4, then copy only _serializedATN into src/CommentsRemover/PythonCommentsRemover/PythonCommentsRemoverLexer.cs.
lexer grammar PythonCommentsRemoverLexer;

@lexer::members {
	private IToken _lastToken;
	public override IToken NextToken() {
		var result = base.NextToken();
		_lastToken = result;
		return result;
	}
}

STRING_LITERAL
	: {Column != 0}? [uUbBfFrR]? [bBrR]? '\'' ( STRING_ESCAPE_SEQ | ~[\\\r\n'] )* '\''
	| {Column != 0}? [uUbBfFrR]? [bBrR]? '"' ( STRING_ESCAPE_SEQ | ~[\\\r\n"] )* '"'
	;

SL_COMMENT
	: '#' ~[\r\n]*
	| {Column == 0}? [ \t]* '\'' ( STRING_ESCAPE_SEQ | ~[\\\r\n'] )* '\'' [ \t]* ( '#' ~[\r\n]* )? ( NEWLINE | EOF )
	| {Column == 0}? [ \t]* '"' ( STRING_ESCAPE_SEQ | ~[\\\r\n"] )* '"' [ \t]* ( '#' ~[\r\n]* )? ( NEWLINE | EOF )
	;

ML_COMMENT_FIRSTLINE
	: {Column == 0}? [ \t]* LONG_STRING
	;

ML_STRING_LITERAL
	: {Column != 0}? [uUbBfFrR]? [bBrR]? LONG_STRING
	;

fragment LONG_STRING
	: '\'\'\'' LONG_STRING_ITEM*? '\'\'\''
	| '"""' LONG_STRING_ITEM*? '"""'
	;

fragment LONG_STRING_ITEM
	: LONG_STRING_CHAR
	| STRING_ESCAPE_SEQ
	;

fragment LONG_STRING_CHAR
	: ~'\\'
	;

fragment STRING_ESCAPE_SEQ
	: '\\' .
	;

fragment NEWLINE
	: '\r'? '\n'
	| '\r'
	;

REST
	: .
	;
