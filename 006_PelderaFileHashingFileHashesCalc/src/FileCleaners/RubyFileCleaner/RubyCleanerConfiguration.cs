/*
 * Ties the Ruby file type to the cleaner class name the calculator searches for.
 */
namespace Peldera.FileHashing.FileHashesCalculator.FileCleaners.RubyFileCleaner
{
    public class RubyCleanerConfiguration : IScriptFileCleanerConfiguration
    {
        public FileType FileType => FileType.Ruby;

        public string FileContentCleaner => "RubyFileContentCleaner";
    }
}
