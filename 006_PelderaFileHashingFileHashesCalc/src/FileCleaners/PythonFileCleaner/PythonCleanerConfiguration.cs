/*
 * Names the cleaner class used for the Python file type, matched by the calculator against class
 * names.
 */
namespace Peldera.FileHashing.FileHashesCalculator.FileCleaners.PythonFileCleaner
{
    public class PythonCleanerConfiguration : IScriptFileCleanerConfiguration
    {
        public FileType FileType => FileType.Python;

        public string FileContentCleaner => "PythonFileContentCleaner";
    }
}
