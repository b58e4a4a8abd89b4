/*
 * Declares read access to an archive's files: listing paths, filtering them by a regular
 * expression, and reading one file as text or a stream, with Maybe results for lookups by full
 * name; callers dispose it after use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Peldera.Infra;

namespace Peldera.Collectors.Handlers
{
    public interface IArchiveReader : IDisposable
    {
        IReadOnlyCollection<(string, Stream)> GetFiles();

        IReadOnlyCollection<string> GetFilePaths();

        IReadOnlyCollection<string> GetFilePathsByPattern(string regexPattern);

        Task<Maybe<string>> ReadFileAsStringAsync(string fullFilename);

        Maybe<Stream> ReadFileAsStream(string fullFilename);
    }
}
