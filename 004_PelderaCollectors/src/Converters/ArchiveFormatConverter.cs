/*
 * Unpacks tar.gz, zip, tar, zst, ar-based and gz inputs onto disk, and packs a directory into a
 * zip file. These are static helpers over SharpZipLib, System.IO.Compression, SharpCompress,
 * LibObjectFile and ZstdSharp. Each extractor either creates a fresh GUID-named folder under the
 * given parent or appends a folder or file name to an output path that must already exist, and it
 * returns where the output went. The zip and tar extractors, the ar branch of ExctractDebFiles and
 * ExtractGz resolve each target against a root that ends in a separator, and they skip or reject
 * targets that land outside it. ExtractZstAsync writes a single decompressed file whose default
 * name ends in .tar.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;
using LibObjectFile.Ar;
using Peldera.Infra;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;
using ZstdSharp;

namespace Peldera.Collectors.Converters
{
    public static class ArchiveFormatConverter
    {
        /// <summary>
        /// Wraps the stream in gzip decompression, reads it as a UTF-8 tar and extracts every entry
        /// into a new GUID-named folder under loadingFolder, so each call gets its own folder.
        /// </summary>
        public static string ExtractTarGz(Stream originalFile, string loadingFolder)
        {
            using GZipInputStream gzipStream = new GZipInputStream(originalFile);
            using TarArchive tarArchive = TarArchive.CreateInputTarArchive(gzipStream, Encoding.UTF8);

            string newDirectory = Directory.CreateDirectory(Path.Combine(loadingFolder, Guid.NewGuid().ToString())).ToString();
            tarArchive.ExtractContents(newDirectory);

            return newDirectory;
        }
        
        /// <summary>
        /// Extracts a zip stream into a new GUID-named folder under loadingFolder and returns the
        /// folder path as created, without the separator added for checks. The archive is opened
        /// with leaveOpen false, so the stream is closed when the method returns.
        /// </summary>
        public static string ExtractZip(Stream originalFile, string loadingFolder)
        {
            Ensure.NotNull(nameof(originalFile), originalFile);
            
            string path = Directory.CreateDirectory(Path.Combine(loadingFolder, Guid.NewGuid().ToString())).ToString();
            string folder = Path.GetFullPath(path);

            // The trailing separator keeps the prefix check exact: with root /r/x, an entry
            // ../x2/f resolves to /r/x2/f, which starts with /r/x but not with /r/x/, so it is
            // skipped.
            if(!folder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                folder+=Path.DirectorySeparatorChar;

            using ZipArchive zipArchive = new ZipArchive(originalFile, ZipArchiveMode.Read, leaveOpen: false);

            foreach (var entry in zipArchive.Entries)
            {
                // Resolving to an absolute path collapses any .. segments before the containment
                // check.
                var completeFileName = Path.GetFullPath(Path.Combine(folder, entry.FullName));

                // Entries that resolve outside the folder are skipped silently rather than failing
                // the whole extraction.
                if (!completeFileName.StartsWith(folder, StringComparison.Ordinal))
                    continue;

                // Parents are created per entry because a file entry may come without a preceding
                // directory entry; for a directory entry such as dir/ this creates the directory
                // itself.
                if (!Directory.Exists(Path.GetDirectoryName(completeFileName)))
                    Directory.CreateDirectory(Path.GetDirectoryName(completeFileName));

                // An empty Name marks a directory entry (its full name ends in a slash), which has
                // nothing to write; files that already exist are overwritten.
                if(!entry.Name.IsNullOrEmpty())
                    entry.ExtractToFile(completeFileName, true);
            }

            return path;
        }
        
        /// <summary>
        /// Writes a zip file at destinationZip holding the files of directory, recursing into
        /// subdirectories and keeping empty ones.
        /// </summary>
        public static void ArchiveDirectoryToStream(string directory, string destinationZip)
        {
            var fastZip = new FastZip
            {
                CreateEmptyDirectories = true,
            };

            fastZip.CreateZip(destinationZip, directory, true, string.Empty);
        }
        
        /// <summary>
        /// Extracts an archive that SharpCompress recognises into outputPath plus outputFolder and
        /// returns that combined path. If the archive or the parent folder is missing, it throws
        /// FileNotFoundException or DirectoryNotFoundException before writing anything.
        /// </summary>
        public static string ExtractTar(string tarPath, string outputPath, string outputFolder = "")
        {
            if(!File.Exists(tarPath))
                throw new FileNotFoundException(tarPath);
            
            if(!Directory.Exists(outputPath))
                throw new DirectoryNotFoundException(outputPath);

            // The folder name is appended by plain string concatenation, so the default carries
            // its own leading backslash; a caller-supplied outputFolder needs its separator in the
            // same way.
            if (string.IsNullOrWhiteSpace(outputFolder))
                outputFolder = @"\TempFiles";

            outputPath += outputFolder;
            
            Directory.CreateDirectory(outputPath);

            string rootPath = Path.GetFullPath(outputPath);

            // As in ExtractZip, the trailing separator stops a sibling folder whose name merely
            // starts with the root's name from passing the containment check.
            if (!rootPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                rootPath += Path.DirectorySeparatorChar;

            using var stream = File.OpenRead(tarPath);
            // ReaderFactory picks the format from the stream's contents and yields entries forward
            // only, one at a time.
            var reader = ReaderFactory.Open(stream);

            while (reader.MoveToNextEntry())
            {
                // Directory entries are skipped; ExtractFullPath recreates the folders a file
                // needs when that file is written.
                if(reader.Entry.IsDirectory)
                    continue;

                // The key is resolved against the root only to test containment; SharpCompress
                // performs the actual write relative to outputPath.
                string entryPath = Path.GetFullPath(Path.Combine(rootPath, reader.Entry.Key));

                if (!entryPath.StartsWith(rootPath, StringComparison.Ordinal))
                    continue;
                
                var extractionOptions = new ExtractionOptions
                {
                    ExtractFullPath = true,
                    Overwrite = true
                };

                // Overwrite replaces files left by an earlier extraction into the same folder.
                reader.WriteEntryToDirectory(@outputPath, extractionOptions);
            }
            
            return outputPath;
        }

        /// <summary>
        /// Decompresses a Zstandard file to outputPath concatenated with outputFileName (default
        /// \temp.tar), replaces any existing file and returns the resulting path. The token reaches
        /// only the file read and the file write; the decompression itself runs synchronously.
        /// </summary>
        public static async Task<string> ExtractZstAsync(
            string zstPath,
            string outputPath,
            string outputFileName = "",
            CancellationToken cancellationToken = default)
        {
            if(!File.Exists(zstPath))
                throw new FileNotFoundException(zstPath);
            
            if(!Directory.Exists(outputPath))
                throw new DirectoryNotFoundException(outputPath);

            if (string.IsNullOrWhiteSpace(outputFileName))
                outputFileName = @"\temp.tar";

            string finalOutputPath = outputPath + outputFileName;

            byte[] fileContent;
            // The compressed bytes, the decompressed stream and its array copy are all held in
            // memory together, so peak use is about the compressed size plus twice the
            // decompressed size.
            await using (var inputStream = new MemoryStream(await File.ReadAllBytesAsync(zstPath, cancellationToken)))
            await using (var zstdStream = new DecompressionStream(inputStream))
            await using (var copyStream = new MemoryStream())
            {
                zstdStream.CopyTo(copyStream);
                fileContent = copyStream.ToArray();
            }

            await File.WriteAllBytesAsync(finalOutputPath, fileContent, cancellationToken);

            return finalOutputPath;
        }
        
        /// <summary>
        /// Extracts an ar archive into outputPath plus outputFolderName (default \DebFiles),
        /// writing each member as a flat file. Any other file falls back to SharpCompress format
        /// detection. Both branches return the combined output path.
        /// </summary>
        public static string ExctractDebFiles(string filePath, string outputPath, 
            string outputFolderName = "")
        {
            if(!File.Exists(filePath))
                throw new FileNotFoundException(filePath);
            
            if(!Directory.Exists(outputPath))
                throw new DirectoryNotFoundException(outputPath);

            if (string.IsNullOrWhiteSpace(outputFolderName))
                outputFolderName = @"\DebFiles";

            outputPath += outputFolderName;
            
            Directory.CreateDirectory(outputPath);

            string rootPath = Path.GetFullPath(outputPath);

            if (!rootPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                rootPath += Path.DirectorySeparatorChar;

            // This using covers only the if statement, so the file is closed before the fallback
            // below reopens it by path.
            using (var debStream = File.OpenRead(filePath))
                if (ArArchiveFile.IsAr(debStream))
                {
                    // IsAr reads the header to detect the format, so the stream is rewound before
                    // the full read.
                    debStream.Position = 0;
                    // ProcessObjectFiles = false keeps members as raw bytes instead of parsing
                    // them as object files, which is why only ArBinaryFile members are written.
                    var arArchive = ArArchiveFile.Read(debStream, new ArArchiveFileReaderOptions(ArArchiveKind.Common) { ProcessObjectFiles = false });
                    foreach (var member in arArchive.Files.OfType<ArBinaryFile>())
                    {
                        // A member name that resolves outside the root is skipped; File.Create
                        // below overwrites an existing file of the same name.
                        string memberPath = Path.GetFullPath(Path.Combine(rootPath, member.Name));

                        if (!memberPath.StartsWith(rootPath, StringComparison.Ordinal))
                            continue;

                        using var memberOutput = File.Create(memberPath);
                        // Rewinding makes the copy start at the member's first byte, whatever
                        // position the read left it at.
                        member.Stream.Position = 0;
                        member.Stream.CopyTo(memberOutput);
                    }
                    return outputPath;
                }

            // The fallback extracts every entry with its stored path and overwrites existing
            // files.
            using var archive = ArchiveFactory.Open(filePath);
            archive.WriteToDirectory(outputPath, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });

            return outputPath;
        }
        
        /// <summary>
        /// Decompresses a single gzip stream into outputFileName inside a new GUID-named folder
        /// under tempFolder and returns the file's path. Disposing the GZipStream also closes
        /// fileStream.
        /// </summary>
        public static string ExtractGz(
            Stream fileStream,
            string tempFolder,
            string outputFileName)
        {
            var folder = Path.Combine(tempFolder, Guid.NewGuid().ToString());
            folder.CreateIfNotExists();

            var folderRoot = Path.GetFullPath(folder);

            if (!folderRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                folderRoot += Path.DirectorySeparatorChar;

            var finalPath = Path.Combine(folder, outputFileName);

            // The name is checked before the file is created, so a name such as ../x throws
            // ArgumentException and leaves only the empty folder behind.
            if (!Path.GetFullPath(finalPath).StartsWith(folderRoot, StringComparison.Ordinal))
                throw new ArgumentException("The output file must be located inside the output folder.", nameof(outputFileName));

            // Declared before the gzip stream, so it is disposed after it, once all decompressed
            // bytes have been copied.
            using var fileOutput = File.Create(finalPath);
            using var stream = new GZipStream(fileStream, CompressionMode.Decompress);

            stream.CopyTo(fileOutput);

            return finalPath;
        }
    }
}
