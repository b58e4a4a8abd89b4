/*
 * Maps the PHP file type to the class name of its content cleaner.
 */
namespace Peldera.FileHashing.FileHashesCalculator.FileCleaners.PhpFileCleaner
{
    public class PhpCleanerConfiguration : IScriptFileCleanerConfiguration
    {
        public FileType FileType => FileType.Php;

        public string FileContentCleaner => "PhpFileContentCleaner";
    }
}
