/*
 * Declares three separate text-to-text operations on file content, for removing whitespace,
 * comments or line endings.
 */
namespace Peldera.FileHashing.FileHashesCalculator.FileCleaners
{
    public interface IScriptFileContentCleaner
    {
        string RemoveWhitespaces(string fileContent);
        string RemoveComments(string fileContent);
        string RemoveLineEndings(string fileContent);
    }
}
