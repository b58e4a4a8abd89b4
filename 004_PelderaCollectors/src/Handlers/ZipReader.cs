/*
 * Implements IArchiveReader over ZipArchive: lists entry paths and opens entries, by exact full
 * name, as streams or strings. The archive is opened in read mode and owns the given stream, so
 * disposing the reader also closes it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Text.RegularExpressions;
using System.IO.Compression;
using Peldera.Infra;

namespace Peldera.Collectors.Handlers
{
    public sealed class ZipReader : IArchiveReader
    {
        private readonly ZipArchive _archive;

        public ZipReader(Stream archiveStream)
        {
            Ensure.NotNull(nameof(archiveStream), archiveStream);

            _archive = new ZipArchive(archiveStream);
        }

        public IReadOnlyCollection<(string, Stream)> GetFiles()
        {
            // Opens every entry at once; the caller is responsible for disposing each returned
            // stream.
            return _archive.Entries.Select(i => (i.FullName, i.Open())).ToList().AsReadOnly();
        }

        public IReadOnlyCollection<string> GetFilePaths()
        {
            return _archive.Entries.Select(i => i.FullName).ToList();
        }
    
        public IReadOnlyCollection<string> GetFilePathsByPattern(string regexPattern)
        {
            // Matches case-insensitively and anywhere in the path unless the pattern is anchored.
            return GetFilePaths().Where(i => Regex.IsMatch(i, regexPattern, RegexOptions.IgnoreCase)).ToList();
        }

        public async Task<Maybe<string>> ReadFileAsStringAsync(string fullFilename)
        {
            Maybe<Stream> file = ReadFileAsStream(fullFilename);
            
            return await file.MapAsync(async _ =>  await _.ToStringAsync());
        }

        public Maybe<Stream> ReadFileAsStream(string fullFilename)
        {
            Ensure.NotNullOrWhitespace(nameof(fullFilename), fullFilename);
            
            // GetEntry looks up the exact full name case-sensitively and returns null when none
            // matches; the result is wrapped by ToMaybe before Open is mapped over it.
            Maybe<ZipArchiveEntry> entry = _archive.GetEntry(fullFilename).ToMaybe();
            
            return entry.Map(i => i.Open());
        }

        public void Dispose()
        {
            _archive?.Dispose();
        }
    }
}
