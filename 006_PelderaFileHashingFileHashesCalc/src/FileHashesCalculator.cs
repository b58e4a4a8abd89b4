/*
 * Computes SHA-1 hashes of script files after normalising their text, so that changes to
 * whitespace, comments or both leave the hash unchanged. Each public method validates the file
 * type and content, then finds the configuration for the type. It uses that configuration's
 * cleaner name to pick a cleaner instance by class name, decodes the bytes to a string, and runs a
 * fixed order of cleaning steps before hashing. The injected configurations and cleaners are only
 * read.
 */
using Peldera.FileHashing.Extensions;
using Peldera.FileHashing.FileHashesCalculator.FileCleaners;
using System;
using System.Collections.Generic;
using System.Linq;
using Peldera.Infra;

namespace Peldera.FileHashing.FileHashesCalculator
{
    public sealed class FileHashesCalculator : IFileHashesCalculator
    {
        private readonly IEnumerable<IScriptFileContentCleaner> _scriptFileContentCleaners;
        private readonly IEnumerable<IScriptFileCleanerConfiguration> _scriptFileCleanerConfigurations;

        /// <summary>
        /// Only these four types pass ValidateFileType. A new language needs an entry here, plus a
        /// configuration and a cleaner whose class name equals the configuration's string.
        /// </summary>
        private static readonly IEnumerable<FileType> AllowedFileTypes = new List<FileType>()
        {
            FileType.JavaScript,
            FileType.Ruby,
            FileType.Python,
            FileType.Php
        };

        public FileHashesCalculator(IEnumerable<IScriptFileContentCleaner> scriptFileContentCleaners,
            IEnumerable<IScriptFileCleanerConfiguration> scriptFileCleanerConfigurations)
        {
            _scriptFileContentCleaners = scriptFileContentCleaners;
            _scriptFileCleanerConfigurations = scriptFileCleanerConfigurations;
        }

        public string CalculateSpacelessFileHash(IReadOnlyCollection<byte> fileContent, FileType fileType)
        {
            ValidateFileType(fileType);
            ValidateContent(fileContent);

            var scriptFileCleanerConfiguration = GetScriptFileCleanerConfiguration(fileType);

            var scriptFileContentCleaner = GetScriptFileContentCleaner(scriptFileCleanerConfiguration.FileContentCleaner);

            var stringRepresentationOfFileContent = ByteArrayExtensions.ToString(fileContent);
            // Whitespace goes first. Because \s also covers line breaks, the following line-ending
            // pass leaves the text as it is; "a b\nc" becomes "abc".
            var fileContentWithoutWhitespaces = scriptFileContentCleaner.RemoveWhitespaces(stringRepresentationOfFileContent);
            var cleanedFileContent = scriptFileContentCleaner.RemoveLineEndings(fileContentWithoutWhitespaces);
            
            return cleanedFileContent.CalculateSha1();
        }

        public string CalculateCommentlessFileHash(IReadOnlyCollection<byte> fileContent, FileType fileType)
        {
            ValidateFileType(fileType);
            ValidateContent(fileContent);

            var scriptFileCleanerConfiguration = GetScriptFileCleanerConfiguration(fileType);

            var scriptFileContentCleaner = GetScriptFileContentCleaner(scriptFileCleanerConfiguration.FileContentCleaner);

            var stringRepresentationOfFileContent = ByteArrayExtensions.ToString(fileContent);
            // Comments are removed while the original line structure is still intact. A line
            // comment ends at its line break, so joining lines first would change what the remover
            // sees as comment.
            var fileContentWithoutComments = scriptFileContentCleaner.RemoveComments(stringRepresentationOfFileContent);
            var cleanedFileContent = scriptFileContentCleaner.RemoveLineEndings(fileContentWithoutComments);
            
            return cleanedFileContent.CalculateSha1();
        }

        public string CalculateCommentlessAndSpacelessFileHash(IReadOnlyCollection<byte> fileContent, FileType fileType)
        {
            ValidateFileType(fileType);
            ValidateContent(fileContent);

            var scriptFileCleanerConfiguration = GetScriptFileCleanerConfiguration(fileType);

            var scriptFileContentCleaner = GetScriptFileContentCleaner(scriptFileCleanerConfiguration.FileContentCleaner);

            var stringRepresentationOfFileContent = ByteArrayExtensions.ToString(fileContent);
            // Comments come out before any whitespace is deleted, so the remover parses the source
            // as written. Afterwards "x = 1\n" ends up as "x=1".
            var fileContentWithoutComments = scriptFileContentCleaner.RemoveComments(stringRepresentationOfFileContent);
            var fileContentWithoutWhitespaces = scriptFileContentCleaner.RemoveWhitespaces(fileContentWithoutComments);
            var cleanedFileContent = scriptFileContentCleaner.RemoveLineEndings(fileContentWithoutWhitespaces);
            
            return cleanedFileContent.CalculateSha1();
        }

        private static void ValidateFileType(FileType fileType)
        {
            // Contains uses enum equality, so an undefined value cast from an int is rejected here
            // too, with its number in the message.
            if (!AllowedFileTypes.Contains(fileType))
            {
                throw new ArgumentException($"Invalid file type hash calculation: {fileType.ToString()}");
            }
        }

        private static void ValidateContent(IReadOnlyCollection<byte> fileContent)
        {
            // This check runs before any lookup or decoding, so content it rejects never reaches a
            // cleaner.
            if (fileContent.IsNullOrEmpty())
            {
                throw new ArgumentException("Cannot calculate hash for null or empty content");
            }
        }
        
        /// <summary>
        /// Returns null when no configuration has this type, and the callers read
        /// FileContentCleaner from the result without checking it.
        /// </summary>
        private IScriptFileCleanerConfiguration GetScriptFileCleanerConfiguration(FileType fileType)
            => _scriptFileCleanerConfigurations.FirstOrDefault(a => a.FileType == fileType);

        /// <summary>
        /// Compares the runtime class name exactly and case-sensitively with the configured string,
        /// for example "RubyFileContentCleaner". The first match wins, and null is returned if none
        /// matches.
        /// </summary>
        private IScriptFileContentCleaner GetScriptFileContentCleaner(string fileContentCleaner)
            => _scriptFileContentCleaners.FirstOrDefault(a => a.GetType().Name.Equals(fileContentCleaner));
    }
}
