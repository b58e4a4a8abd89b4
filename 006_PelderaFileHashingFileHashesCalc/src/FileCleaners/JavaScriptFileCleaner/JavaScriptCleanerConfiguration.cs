/*
 * Maps the JavaScript file type to the name of the cleaner class that the hash calculator looks up
 * by type name.
 */
namespace Peldera.FileHashing.FileHashesCalculator.FileCleaners.JavaScriptFileCleaner
{
    public sealed class JavaScriptCleanerConfiguration : IScriptFileCleanerConfiguration
    {
        public FileType FileType => FileType.JavaScript;

        public string FileContentCleaner => "JavaScriptFileContentCleaner";
    }
} 
