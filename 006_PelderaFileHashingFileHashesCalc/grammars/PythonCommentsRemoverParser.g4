// Regenerate: java -jar antlr4-csharp-4.6.6-complete.jar (tools/ of NuGet Antlr4.CodeGenerator 4.6.6) -Dlanguage=CSharp_v4_5 -package Peldera.FileHashing.FileHashesCalculator.CommentsRemover.PythonCommentsRemover -o <tmp> PythonCommentsRemoverLexer.g4 PythonCommentsRemoverParser.g4, then copy only _serializedATN into src/CommentsRemover/PythonCommentsRemover/PythonCommentsRemoverParser.cs.
parser grammar PythonCommentsRemoverParser;

options { tokenVocab=PythonCommentsRemoverLexer; }

@parser::members {
	private void ReplaceWithEmpty(string text) {
		string[] lineBreaks = { "\r\n", "\n", "\\\r\n", "\\\n" };
		text.Split(lineBreaks, StringSplitOptions.None)
			.Select(line => string.Empty)
			.Aggregate(newContext, (sb, line) => sb.Append(line).Append(Environment.NewLine));
		newContext.Length -= Environment.NewLine.Length;
	}

	private void ProcessNotAComment(string text) {
		newContext.Append(text);
	}

	private void ProcessComment(string text) {
		ReplaceWithEmpty(text);
	}

	public StringBuilder newContext = new StringBuilder();
}

compilationUnit
	: ( ML_STRING_LITERAL {ProcessNotAComment($ML_STRING_LITERAL.text);}
	  | STRING_LITERAL {ProcessNotAComment($STRING_LITERAL.text);}
	  | SL_COMMENT {ProcessComment($SL_COMMENT.text);}
	  | ML_COMMENT_FIRSTLINE {ProcessComment($ML_COMMENT_FIRSTLINE.text);}
	  | REST {ProcessNotAComment($REST.text);}
	  )*
	;
