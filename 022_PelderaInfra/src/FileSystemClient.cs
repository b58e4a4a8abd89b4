/*
 * Implements the storage client over a local working directory, which the constructor creates if
 * it is missing; each relative path is joined onto that directory. Writes go through ShouldWrite,
 * create parent directories first, and silently skip an existing target unless overwrite is set.
 * Reads report a missing file as None, while listings and file URLs are mapped back to relative
 * paths by GetRelativePath. The work is synchronous underneath and returns completed tasks, except
 * where file I/O is awaited.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Peldera.Infra
{
    public sealed class FileSystemClient : IStorageServiceClient
    {
        private const int FileStreamBufferSize = 4096;
        private readonly string _workingDirectory;

        public FileSystemClient(string workingDirectory)
        {
            Ensure.NotNullOrWhitespace(nameof(workingDirectory), workingDirectory);
            DirectoryUtils.CreateIfNotExists(workingDirectory);
            _workingDirectory = workingDirectory;
        }

        public Task<bool> IsExistsAsync(string relativePath)
        {
            Ensure.NotNullOrWhitespace(nameof(relativePath), relativePath);
            var fullPath = GetFullPath(relativePath);
            // Directories count as existing too, so a directory at the target path also blocks a
            // write without overwrite.
            return Task.FromResult(File.Exists(fullPath) || Directory.Exists(fullPath));
        }

        public Task<Maybe<IRemoteFile>> GetFileAsync(string relativePath)
        {
            Ensure.NotNullOrWhitespace(nameof(relativePath), relativePath);
            var fullPath = GetFullPath(relativePath);
            if (File.Exists(fullPath))
            {
                // The stream is opened read-write and shared for both reading and writing, through
                // the same helper that uploads use.
                return Task.FromResult(Maybe<IRemoteFile>.Set(new RemoteFileSystemFile(GetWritableFileStream(fullPath), relativePath)));
            }

            return Task.FromResult(Maybe<IRemoteFile>.None);
        }

        public async Task<bool> GetFileAsync(string externalRelativePath, string filePathToSaveObjectTo, CancellationToken cancellationToken = default)
        {
            // The destination is resolved under the working directory like any other relative
            // path, and the result is true even when the source was missing.
            await CopyFileAsync(externalRelativePath, filePathToSaveObjectTo);
            return true;
        }

        public Task<Maybe<Stream>> GetFileStreamAsync(string relativePath)
        {
            Ensure.NotNullOrWhitespace(nameof(relativePath), relativePath);
            var fullPath = GetFullPath(relativePath);
            if (!File.Exists(fullPath))
            {
                return Task.FromResult(Maybe<Stream>.None);
            }

            return Task.FromResult(Maybe<Stream>.Set(File.OpenRead(fullPath)));
        }

        public async Task UploadFileAsync(Stream content, string relativePath, bool overwrite = false)
        {
            Ensure.NotNull(nameof(content), content);
            Ensure.NotNullOrWhitespace(nameof(relativePath), relativePath);

            var isExists = await IsExistsAsync(relativePath);
            if (ShouldWrite(isExists, overwrite))
            {
                using var destinationStream = GetWritableFileStream(CreatePath(GetFullPath(relativePath)));
                await content.CopyToAsync(destinationStream);
                // OpenOrCreate leaves old bytes in place, so the length is cut to what was
                // written: overwriting a 100-byte file with 40 bytes leaves 40, not 100.
                destinationStream.SetLength(destinationStream.Position);
            }
        }

        public async Task PutBufferAsObjectAsync(string data, string relativePath, bool overwrite = false)
        {
            Ensure.NotNullOrWhitespace(nameof(data), data);
            Ensure.NotNullOrWhitespace(nameof(relativePath), relativePath);

            var isExists = await IsExistsAsync(relativePath);
            if (ShouldWrite(isExists, overwrite))
            {
                await File.WriteAllTextAsync(CreatePath(GetFullPath(relativePath)), data);
            }
        }

        public async Task PutBufferAsObjectAsync(byte[] data, string relativePath, bool overwrite = false)
        {
            Ensure.NotNull(nameof(data), data);
            Ensure.NotNullOrWhitespace(nameof(relativePath), relativePath);

            var isExists = await IsExistsAsync(relativePath);
            if (ShouldWrite(isExists, overwrite))
            {
                await File.WriteAllBytesAsync(CreatePath(GetFullPath(relativePath)), data);
            }
        }

        public Task<IReadOnlyCollection<string>> GetRecursiveDirectoryListAsync(string relativePath)
        {
            Ensure.NotNullOrWhitespace(nameof(relativePath), relativePath);
            List<string> listing = new List<string>();
            // Paths come back relative to the working directory, depth first, with each
            // directory's files listed before its subdirectories.
            InnerGetDirectoryListRecursive(listing, GetFullPath(relativePath));
            return Task.FromResult((IReadOnlyCollection<string>)listing);
        }

        public Task<Maybe<IRemoteFile>> GetUploadedFileAsync(string uploadUrl)
        {
            Ensure.NotNullOrWhitespace(nameof(uploadUrl), uploadUrl);

            var uriResult = new Uri(uploadUrl);
            if (uriResult.Scheme != Uri.UriSchemeFile)
            {
                throw new ArgumentOutOfRangeException(nameof(uploadUrl), $"Cannot process {uploadUrl} value's scheme: {uriResult.Scheme}, only file system paths are supported");
            }

            return GetFileAsync(GetRelativePath(uriResult.LocalPath));
        }

        public async Task<bool> CopyFileAsync(string relativePath, string destRelativePath, bool overwrite = false)
        {
            Ensure.NotNullOrWhitespace(nameof(relativePath), relativePath);

            var file = await GetFileStreamAsync(relativePath);
            if (file.HasValue)
            {
                using var sourceStream = file.Value;
                await UploadFileAsync(sourceStream, destRelativePath, overwrite);
            }

            // Returns true whether or not the source existed; a missing source copies nothing.
            return true;
        }

        public async Task<bool> DeleteFileAsync(string relativePath)
        {
            if (await IsExistsAsync(relativePath))
            {
                File.Delete(GetFullPath(relativePath));
            }

            return true;
        }

        private void InnerGetDirectoryListRecursive(List<string> listing, string path)
        {
            listing.AddRange(Directory.EnumerateFiles(path).Select(GetRelativePath));
            foreach (string directory in Directory.EnumerateDirectories(path))
            {
                InnerGetDirectoryListRecursive(listing, directory);
            }
        }

        private string GetRelativePath(string fullPath)
        {
            // The match ignores case and must start at index 0; paths outside the working
            // directory come back unchanged.
            if (fullPath.IndexOf(_workingDirectory, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return fullPath;
            }

            // The extra character removed is the separator after the working directory, so
            // "/data/a/b.txt" becomes "a/b.txt".
            return fullPath.Remove(0, _workingDirectory.Length + 1);
        }

        private static string CreatePath(string fullPath)
        {
            // Creates any missing parent directories so that the write which follows has a folder
            // to land in.
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            return fullPath;
        }

        private string GetFullPath(string relativePath)
        {
            // Path.Join only concatenates, so a leading separator in relativePath doesn't discard
            // the working directory as Path.Combine would.
            return Path.Join(_workingDirectory, relativePath);
        }

        private bool ShouldWrite(bool isExists, bool overwrite)
        {
            // Writes when the target is absent or overwrite is requested; an existing target with
            // overwrite false is skipped without error.
            return !isExists | overwrite;
        }

        private static FileStream GetWritableFileStream(string fullPath)
        {
            // Opened for async I/O with a 4096-byte buffer; OpenOrCreate means existing content is
            // not truncated here.
            return new FileStream(fullPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite, FileStreamBufferSize, true);
        }
    }
}
