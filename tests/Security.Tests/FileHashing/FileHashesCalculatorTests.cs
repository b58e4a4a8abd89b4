/*
 * Checks the three hashes of the file hashes calculator, built once from an Autofac container,
 * over JavaScript, Ruby, Python and PHP samples. Each theory case hashes the UTF-8 bytes of its
 * three strings and compares them. The comment and whitespace rules are therefore checked only
 * through equal or unequal hashes.
 */
using Autofac;
using Peldera.FileHashing.FileHashesCalculator;
using Peldera.FileHashing.FileHashesCalculator.FileCleaners;
using Xunit;

namespace Security.Tests.FileHashing;

/// <summary>
/// The three hashes of the file hashes calculator (006), resolved through RegisterFileHashesCalculator().
/// Each case: the source with comments, the same text with only the comments cut out, and the
/// source reformatted (whitespace only) without its comments.
/// </summary>
public sealed class FileHashesCalculatorTests
{
    private static readonly IFileHashesCalculator Calculator = BuildCalculator();

    private static IFileHashesCalculator BuildCalculator()
    {
        var builder = new ContainerBuilder();
        builder.RegisterFileHashesCalculator();
        return builder.Build().Resolve<IFileHashesCalculator>();
    }

    public static TheoryData<FileType, string, string, string> Sources => new()
    {
        {
            FileType.JavaScript,
            "// greeting\nfunction greet(name) { /* build\n the text */ return `Hi ${name} // no`; } // done\nconst re = /a\\/b/g;\n",
            "\nfunction greet(name) { \n return `Hi ${name} // no`; } \nconst re = /a\\/b/g;\n",
            "function greet(name)\n{\n  return `Hi ${name} // no`;\n}\nconst re = /a\\/b/g;"
        },
        {
            FileType.Ruby,
            "# frozen\nname = 'a # b' # trailing\nputs \"hi #{name}\" # say\n=begin\nblock\n=end\n",
            "\nname = 'a # b' \nputs \"hi #{name}\" \n",
            "name='a # b'\nputs \"hi #{name}\""
        },
        {
            FileType.Python,
            "import os  # os module\n\ndef f(x):\n    \"\"\"Doc.\"\"\"\n    return x + '#'  # add\n",
            "import os  \n\ndef f(x):\n\n    return x + '#'  \n",
            "import os\ndef f(x):\n  return x+'#'\n"
        },
        {
            FileType.Php,
            "<p>it's</p>\n<?php\n// line\n$a = 'x'; # shell\n/* block */ echo \"v {$a} // no\";\n?>\n",
            "<p>it's</p>\n<?php\n\n$a = 'x'; \n echo \"v {$a} // no\";\n?>\n",
            "<p>it's</p><?php $a='x';\necho \"v {$a} // no\"; ?>\n"
        }
    };

    [Theory]
    [MemberData(nameof(Sources))]
    public void HashesIgnoreCommentsAndWhitespace(FileType type, string withComments, string commentsCut, string reformatted)
    {
        static byte[] B(string s) => System.Text.Encoding.UTF8.GetBytes(s);

        Assert.Equal(Calculator.CalculateCommentlessFileHash(B(commentsCut), type), Calculator.CalculateCommentlessFileHash(B(withComments), type));
        Assert.Equal(Calculator.CalculateCommentlessAndSpacelessFileHash(B(reformatted), type), Calculator.CalculateCommentlessAndSpacelessFileHash(B(withComments), type));
        // Spaces and tabs added before each newline must not change the spaceless hash.
        Assert.Equal(Calculator.CalculateSpacelessFileHash(B(commentsCut.Replace("\n", " \t\n")), type), Calculator.CalculateSpacelessFileHash(B(commentsCut), type));
        // The spaceless hash keeps comments, so the text with comments hashes differently.
        Assert.NotEqual(Calculator.CalculateSpacelessFileHash(B(commentsCut), type), Calculator.CalculateSpacelessFileHash(B(withComments), type));
    }
}
