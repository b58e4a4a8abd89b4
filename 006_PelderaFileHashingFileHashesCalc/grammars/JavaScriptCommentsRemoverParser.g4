// Regenerate: java -jar antlr4-csharp-4.6.6-complete.jar (tools/ of NuGet Antlr4.CodeGenerator 4.6.6) -Dlanguage=CSharp_v4_5 -package Peldera.FileHashing.FileHashesCalculator.CommentsRemover.JavaScriptCommentsRemover -o <tmp> JavaScriptCommentsRemoverLexer.g4 JavaScriptCommentsRemoverParser.g4, then copy only _serializedATN into src/CommentsRemover/JavaScriptCommentsRemover/JavaScriptCommentsRemoverParser.cs.
parser grammar JavaScriptCommentsRemoverParser;

options { tokenVocab=JavaScriptCommentsRemoverLexer; }

@parser::members {
    public StringBuilder newContext = new StringBuilder();

    private void ReplaceWithEmpty(string text)
    {
            text.Split(new[] { "\r\n", "\n", "\\\r\n", "\\\n" }, StringSplitOptions.None).Select(line => string.Empty)
                .Aggregate(newContext,
                    (sb, line) => sb.Append(line).Append(Environment.NewLine));
            newContext.Length -= Environment.NewLine.Length;
        
    }

    private void ProcessNotAComment(string text) => newContext.Append(text);

    private void ProcessComment(string text) => ReplaceWithEmpty(text);
}

compilationUnit
    : ( STRING_LITERAL {ProcessNotAComment($STRING_LITERAL.text);}
      | SL_COMMENT {ProcessComment($SL_COMMENT.text);}
      | ML_COMMENT {ProcessComment($ML_COMMENT.text);}
      | IDENTIFIER {ProcessNotAComment($IDENTIFIER.text);}
      | REG_EXPR {ProcessNotAComment($REG_EXPR.text);}
      | REST {ProcessNotAComment($REST.text);}
      | templateStringLiteral {}
      | ( html {} )
      )*
    ;

templateStringLiteral
    : b1=BACKTICK {ProcessNotAComment($b1.text);} templateStringAtom* b2=BACKTICKINSIDE {ProcessNotAComment($b2.text);}
    ;

templateStringAtom
    : TEMPLATE_LITERAL_ATOM {ProcessNotAComment($TEMPLATE_LITERAL_ATOM.text);}
    | PLACEHOLDER_START {ProcessNotAComment($PLACEHOLDER_START.text);} compilationUnit PLACEHOLDER_END {ProcessNotAComment($PLACEHOLDER_END.text);}
    ;

html
    : h1=HTML_START {ProcessNotAComment($h1.text);} htmlREST* h3=HTML_END_TAG {ProcessNotAComment($h3.text);}
    | h1=HTML_START_TAG {ProcessNotAComment($h1.text);} htmlREST* h3=HTML_END_TAG {ProcessNotAComment($h3.text);}
    ;

htmlREST
    : htmlBrackets
    | html
    | HTML_REST {ProcessNotAComment($HTML_REST.text);}
    ;

htmlBrackets
    : h1=HTML_BRACKETS_START {ProcessNotAComment($h1.text);} commentsInsideBrackets* h3=HTML_HTMLBRACKETS_END {ProcessNotAComment($h3.text);}
    | h1=HTML_HTMLBRACKETS_START {ProcessNotAComment($h1.text);} commentsInsideBrackets* h3=HTML_HTMLBRACKETS_END {ProcessNotAComment($h3.text);}
    ;

commentsInsideBrackets
    : HTML_HTMLBRACKETS_SL_COMMENT {ProcessComment($HTML_HTMLBRACKETS_SL_COMMENT.text);}
    | HTML_HTMLBRACKETS_ML_COMMENT {ProcessComment($HTML_HTMLBRACKETS_ML_COMMENT.text);}
    | HTML_HTMLBRACKETS_REST {ProcessNotAComment($HTML_HTMLBRACKETS_REST.text);}
    | htmlBrackets
    ;
