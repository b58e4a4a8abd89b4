/*
 * Deletes a set of folders recursively, once, on the first Dispose, and skips folders that do not
 * exist. An exception on one folder stops the loop, so the remaining folders stay on disk, and
 * Disposable logs the exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.Infrastructure.Utils;

public sealed class DisposableFolders : IDisposable
{
    private readonly Disposable _folderCleaner;

    /// <summary>
    /// The lambda holds a reference to paths itself, so changes to that collection before disposal
    /// change which folders get deleted.
    /// </summary>
    public DisposableFolders(ICollection<string> paths, IExtendedLogger logger, IFileSystem fileSystem)
    {
        Paths = paths;
        _folderCleaner = new Disposable(
            () =>
            {
                foreach (var path in paths)
                {
                    if (fileSystem.Directory.Exists(path))
                    {
                        new DirectoryInfo(path).Delete(true);
                    }
                }
            },
            logger);
    }

    private ICollection<string> Paths { get; }

    public void Dispose()
    {
        _folderCleaner.Dispose();
    }

    public override string ToString() => Paths.ToString();
}
