// Regenerate: java -jar antlr4-csharp-4.6.6-complete.jar (tools/ of NuGet Antlr4.CodeGenerator 4.6.6) -Dlanguage=CSharp_v4_5 -package Peldera.FileHashing.FileHashesCalculator.CommentsRemover.RubyCommentsRemover -o <tmp> RubyCommentsRemoverLexer.g4 RubyCommentsRemoverParser.g4, then copy only _serializedATN into src/CommentsRemover/RubyCommentsRemover/RubyCommentsRemoverParser.cs.
parser grammar RubyCommentsRemoverParser;

options { tokenVocab=RubyCommentsRemoverLexer; }

@parser::members {
public StringBuilder newContext = new StringBuilder();

void ReplaceWithEmpty(string text)
{
   string[] splitters = {"\r\n", "\n", "\\\r\n", "\\\n"};
   text
      .Split(splitters, StringSplitOptions.None)
      .Select(line => string.Empty)
      .Aggregate(newContext, (sb, line) => sb.Append(line).Append(Environment.NewLine));
      newContext.Length -= Environment.NewLine.Length; 
}

void ProcessNotAComment(string text)
{
   newContext.Append(text);
}

void ProcessComment(string text)
{
   ReplaceWithEmpty(text);
}
}

compilationUnit
    : ( SINGLE_QUOTE_LITERAL {ProcessNotAComment($SINGLE_QUOTE_LITERAL.text);}
      | NON_INTERPOLABLE_AND_REGEX_AND_COMMAND_PERCENT_LITERALS {ProcessNotAComment($NON_INTERPOLABLE_AND_REGEX_AND_COMMAND_PERCENT_LITERALS.text);}
      | REG_EXPR {ProcessNotAComment($REG_EXPR.text);}
      | SL_COMMENT {ProcessComment($SL_COMMENT.text);}
      | ML_COMMENT {ProcessComment($ML_COMMENT.text);}
      | REST { ProcessNotAComment( $REST.text ); }
      | ( {_input.La(1) != EOF}? heredocsInterpolaton {} )
      | ( {_input.La(1) != EOF}? heredocsNonInterpolable {} )
      | ( doubleQuotesInterpolation {} )
      | ( percentLiteralsInterpolation {} )
      )*
    ;

doubleQuotesInterpolation
    : DOUBLE_QUOTES_BEGIN { ProcessNotAComment( $DOUBLE_QUOTES_BEGIN.text ); } doubleQuotesInterpolationAtom* DOUBLE_QUOTES_END { ProcessNotAComment( $DOUBLE_QUOTES_END.text ); }
    ;

doubleQuotesInterpolationAtom
    : DOUBLE_QUOTES_INTERPOLATION_ATOM { ProcessNotAComment( $DOUBLE_QUOTES_INTERPOLATION_ATOM.text ); }
    | DOUBLE_QUOTES_INTERPOLATION_BEGIN { ProcessNotAComment( $DOUBLE_QUOTES_INTERPOLATION_BEGIN.text ); } compilationUnit INTERPOLATION_END { ProcessNotAComment( $INTERPOLATION_END.text ); }
    ;

percentLiteralsInterpolation
    : PERCENT_LITERALS_BEGIN { ProcessNotAComment( $PERCENT_LITERALS_BEGIN.text ); } percentLiteralsInterpolationAtom* PERCENT_LITERALS_END { ProcessNotAComment( $PERCENT_LITERALS_END.text ); }
    ;

percentLiteralsInterpolationAtom
    : PERCENT_LITERALS_INTERPOLATION_ATOM { ProcessNotAComment( $PERCENT_LITERALS_INTERPOLATION_ATOM.text ); }
    | PERCENT_LITERALS_INTERPOLATION_BEGIN { ProcessNotAComment( $PERCENT_LITERALS_INTERPOLATION_BEGIN.text ); } compilationUnit INTERPOLATION_END { ProcessNotAComment( $INTERPOLATION_END.text ); }
    ;

heredocsInterpolaton
    : heredocsInterpolableAtom* HEREDOCS_INTERPOLABLE_END { ProcessNotAComment( $HEREDOCS_INTERPOLABLE_END.text ); }
    ;

heredocsInterpolableAtom
    : HEREDOCS_INTERPOLABLE_ATOM { ProcessNotAComment( $HEREDOCS_INTERPOLABLE_ATOM.text ); }
    | HEREDOCS_INTERPOLABLE_INTERPOLATION_BEGIN { ProcessNotAComment( $HEREDOCS_INTERPOLABLE_INTERPOLATION_BEGIN.text ); } compilationUnit INTERPOLATION_END { ProcessNotAComment( $INTERPOLATION_END.text ); }
    ;

heredocsNonInterpolable
    : heredocsNonInterpolableAtom* HEREDOCS_NON_INTERPOLABLE_END { ProcessNotAComment( $HEREDOCS_NON_INTERPOLABLE_END.text ); }
    ;

heredocsNonInterpolableAtom
    : HEREDOCS_NON_INTERPOLABLE_ATOM { ProcessNotAComment( $HEREDOCS_NON_INTERPOLABLE_ATOM.text ); }
    ;
