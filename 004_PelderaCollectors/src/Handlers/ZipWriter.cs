/*
 * Packs a list of files into an in-memory zip archive, naming each entry with GetRelativeFilePath
 * against rootDirectory.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Peldera.Infra;

namespace Peldera.Collectors.Handlers
{
    public sealed class ZipWriter
    {
        public MemoryStream Compress(IReadOnlyCollection<string> files,
            string rootDirectory)
        {
            var outStream = new MemoryStream();

            // leaveOpen true keeps outStream usable after the archive is disposed at the end of
            // the method, which is when the zip's central directory is written to it.
            using var zip = new ZipArchive(outStream, ZipArchiveMode.Create, true);

            foreach (string file in files)
            {
                ZipArchiveEntry entry = zip.CreateEntry(file.GetRelativeFilePath(rootDirectory));
                using Stream entryStream = entry.Open();

                // Each file is read whole into memory before being written to its entry.
                entryStream.Write(File.ReadAllBytes(file));
                entryStream.Flush();
            }

            return outStream;
        }
    }
}
