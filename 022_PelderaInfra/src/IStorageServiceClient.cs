/*
 * Storage operations on files addressed by relative paths: upload, read, existence checks,
 * recursive listing, copy and delete. Reads that can come back empty return Maybe rather than a
 * nullable value.
 */
namespace Peldera.Infra;

public interface IStorageServiceClient
{
    Task UploadFileAsync(Stream content, string relativePath, bool overwrite = false);
    Task<Maybe<IRemoteFile>> GetUploadedFileAsync(string uploadUrl);
    Task<Maybe<IRemoteFile>> GetFileAsync(string relativePath);
    /// <summary>
    /// This overload writes the object to the given local path and reports the outcome as a bool
    /// instead of returning a Maybe.
    /// </summary>
    Task<bool> GetFileAsync(string externalRelativePath, string filePathToSaveObjectTo, CancellationToken cancellationToken = default);
    Task<bool> IsExistsAsync(string relativePath);
    Task<Maybe<Stream>> GetFileStreamAsync(string relativePath);
    Task PutBufferAsObjectAsync(string data, string relativePath, bool overwrite = false);
    Task PutBufferAsObjectAsync(byte[] data, string relativePath, bool overwrite = false);
    Task<IReadOnlyCollection<string>> GetRecursiveDirectoryListAsync(string relativePath);
    Task<bool> CopyFileAsync(string relativePath, string destRelativePath, bool overwrite = false);
    Task<bool> DeleteFileAsync(string relativePath);
}
