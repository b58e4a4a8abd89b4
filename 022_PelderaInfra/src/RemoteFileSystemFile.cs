/*
 * Wraps an opened local file stream as an IRemoteFile; disposing the wrapper disposes that stream.
 */
namespace Peldera.Infra;

public sealed class RemoteFileSystemFile : IRemoteFile
{
    private readonly FileStream _fileStream;

    public RemoteFileSystemFile(FileStream fileStream, string relativeFilePath)
    {
        _fileStream = fileStream;
        RelativeFilePath = relativeFilePath;
    }

    public Stream Stream => _fileStream;

    public string RelativeFilePath { get; }

    public void Dispose()
    {
        // The null check lets a wrapper built without a stream be disposed without error.
        _fileStream?.Dispose();
    }
}
