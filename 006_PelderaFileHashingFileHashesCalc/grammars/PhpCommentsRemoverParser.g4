// Regenerate: java -jar antlr4-csharp-4.6.6-complete.jar (tools/ of NuGet Antlr4.CodeGenerator 4.6.6) -Dlanguage=CSharp_v4_5 -package Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PhpCommentsRemover -o <tmp> PhpCommentsRemoverLexer.g4 PhpCommentsRemoverParser.g4, then copy only _serializedATN into src/CommentsRemover/PhpCommentsRemover/PhpCommentsRemoverParser.cs.
parser grammar PhpCommentsRemoverParser;

options { tokenVocab=PhpCommentsRemoverLexer; }

@parser::members {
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
}

compilationUnit
	: ( PHP_START {ProcessNotAComment($PHP_START.text);}
	  | REST {ProcessNotAComment($REST.text);}
	  | templatePHP {}
	  )*
	;

templatePHP
	: PHP_END {ProcessNotAComment($PHP_END.text);}
	| SINGLE_QUOTE_STRING {ProcessNotAComment($SINGLE_QUOTE_STRING.text);}
	| ML_COMMENT {ProcessComment($ML_COMMENT.text);}
	| SL_COMMENT {ProcessComment($SL_COMMENT.text);}
	| SHELL_STYLE_COMMENT {ProcessComment($SHELL_STYLE_COMMENT.text);}
	| BACK_QUOTE_STRING {ProcessNotAComment($BACK_QUOTE_STRING.text);}
	| templateStringInterpolation {}
	| templateHereDoc {}
	| templateNowDoc {}
	| PHP_REST {ProcessNotAComment($PHP_REST.text);}
	;

templateStringInterpolation
	: DOUBLE_QUOTE {ProcessNotAComment($DOUBLE_QUOTE.text);} templateCurlyDollar* DOUBLE_QUOTEININTERPOLATION {ProcessNotAComment($DOUBLE_QUOTEININTERPOLATION.text);}
	;

templateCurlyDollar
	: INTERPOLATIONSTRING_REST {ProcessNotAComment($INTERPOLATIONSTRING_REST.text);}
	| CURLY_DOLLAR {ProcessNotAComment($CURLY_DOLLAR.text);} templatePHP* CURLY_END {ProcessNotAComment($CURLY_END.text);}
	;

templateHereDoc
	: HEREDOC_START {ProcessNotAComment($HEREDOC_START.text);} hereDocsBody* HEREDOC_END {ProcessNotAComment($HEREDOC_END.text);}
	;

hereDocsBody
	: HEREDOC_REST {ProcessNotAComment($HEREDOC_REST.text);}
	| HEREDOC_CURLY_DOLLAR {ProcessNotAComment($HEREDOC_CURLY_DOLLAR.text);} templatePHP* CURLY_END {ProcessNotAComment($CURLY_END.text);}
	;

templateNowDoc
	: NOWDOC_START {ProcessNotAComment($NOWDOC_START.text);} nowdocsRest* NOWDOC_END {ProcessNotAComment($NOWDOC_END.text);}
	;

nowdocsRest
	: NOWDOC_REST {ProcessNotAComment($NOWDOC_REST.text);}
	;
