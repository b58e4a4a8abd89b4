/*
 * Reads a tar stream, optionally gzip-compressed, forward only, and copies entries whose names
 * pass a predicate into memory streams. ReadMatchedFilesAsStream walks the entries once; a second
 * call continues from where the stream stopped instead of restarting. The returned streams belong
 * to the reader and are disposed with it, so callers must finish with them before disposing the
 * reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using Peldera.Infra;

namespace Peldera.Collectors.Handlers
{
    public sealed class TarReader: IDisposable
    {

        /// <summary>
        /// Message of the ArgumentException that ends enumeration when a duplicate header key is
        /// met.
        /// </summary>
        private const string DuplicatedHeaderExceptionPattern = "An item with the same key has already been added. *";
        private readonly TarInputStream _archive;
        private readonly GZipInputStream _gzipStream;

        /// <summary>
        /// Every stream handed out, kept so Dispose can release them all.
        /// </summary>
        private readonly List<MemoryStream> _openEntries;

        public TarReader(Stream stream, bool gzFormat = false)
        {
            Ensure.NotNull(nameof(stream), stream);

            _openEntries = new List<MemoryStream>();

            if (gzFormat)
            {
                // The gzip layer gets its own field so it can be disposed alongside the tar
                // stream.
                _gzipStream = new GZipInputStream(stream);
                _archive = new TarInputStream(_gzipStream, Encoding.UTF8);
            }
            else
            {
                _archive = new TarInputStream(stream, Encoding.UTF8);
            }
        }

        public void Dispose()
        {
            _archive?.Dispose();
            _gzipStream?.Dispose();
            _openEntries?.ForEach(entry => entry?.Dispose());
        }

        /// <summary>
        /// Returns name-and-stream pairs for matching entries in archive order. It stops at the end
        /// of the archive, at an entry with an empty or whitespace name, or at a duplicate-header
        /// error, and rethrows a TarException as InvalidDataException.
        /// </summary>
        public IReadOnlyCollection<(string, MemoryStream)> ReadMatchedFilesAsStream(
            Func<string, bool> expression)
        {
            var files = new List<(string, MemoryStream)>();

            try
            {
                TarEntry entry = _archive.GetNextEntry();
                while (entry is not null && !entry.Name.IsNullOrWhitespace())
                {
                    if (expression(entry.Name))
                    {
                        MemoryStream entryStream = GetEntryStream(entry);

                        files.Add((entry.Name, entryStream));
                    }

                    // Entries that do not match are never read; moving to the next entry passes
                    // over their data.
                    TryGetNextEntry(out entry);
                }
            }
            catch (TarException ex)
            {
                throw new InvalidDataException("Could not enumerate the entries", ex);
            }

            return files;
        }

        private void TryGetNextEntry(out TarEntry entry)
        {
            try
            {
                entry = _archive.GetNextEntry();
            }
            catch (ArgumentException ex) when (Regex.Match(ex.Message, DuplicatedHeaderExceptionPattern).Success)
            {
                entry = null;
            }
        }

        private MemoryStream GetEntryStream(TarEntry entry)
        {
            // The whole entry is buffered in memory, and Size is cast to int for the read, so each
            // entry must fit in an int length.
            var buffer = new byte[entry.Size];

            var entryStream = new MemoryStream();
            _openEntries.Add(entryStream);

            var writer = new BinaryWriter(entryStream);

            _archive.Read(buffer, 0, (int) entry.Size);
            writer.Write(buffer, 0, buffer.Length);

            // Rewound so callers read from the first byte.
            entryStream.Position = 0;

            return entryStream;
        }
    }
}
