/*
 * Keeps a list of temporary folders so they can be removed together. AddFolder creates each folder
 * at once through DisposableFolder.Create and records it, and DisposeAll disposes them in the
 * order they were added.
 */
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.Utils;

namespace Peldera.SourceResolver.Carthage.Providers;

public sealed class CarthageDisposableFolder:ICarthageDisposableFolder
{
    private readonly IOperatingSystemProvider _operatingSystemProvider;
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;
    /// <summary>
    /// Filled only by AddFolder; DisposeAll does not empty it.
    /// </summary>
    private readonly IList<DisposableFolder> _disposableFolders = new List<DisposableFolder>();

    public CarthageDisposableFolder(IOperatingSystemProvider operatingSystemProvider,
        IExtendedLogger logger,
        IFileSystem fileSystem)
    {
        _operatingSystemProvider = operatingSystemProvider;
        _logger = logger;
        _fileSystem = fileSystem;
    }
    
    public void AddFolder(string path)
    {
        var disposableFolder = new DisposableFolder(path, _logger, _operatingSystemProvider, _fileSystem).Create();
        _disposableFolders.Add(disposableFolder);
    }

    public void DisposeAll()
    {
        foreach (var folder in _disposableFolders)
        {
            folder.Dispose();
        }
    }
}
