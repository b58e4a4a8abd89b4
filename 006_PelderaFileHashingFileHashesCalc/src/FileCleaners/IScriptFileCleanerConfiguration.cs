/*
 * Pairs a FileType with a string value for its content cleaner.
 */
namespace Peldera.FileHashing.FileHashesCalculator.FileCleaners
{
    public interface IScriptFileCleanerConfiguration
    {
        FileType FileType { get; }
        string FileContentCleaner { get; }
    }
}
