/*
 * Owns a folder that it creates on demand and deletes recursively when disposed. Create makes the
 * directory and, when both a user context and a permissions manager were supplied, gives that user
 * exclusive permissions on it. Dispose runs the deletion through a Disposable, so the deletion
 * happens at most once and its failures are logged rather than thrown. On Windows a failed delete
 * is retried after the file attributes are cleared.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.PermissionsManagement;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

namespace Peldera.SourceResolver.Infrastructure.Utils;

public sealed class DisposableFolder : IDisposable
{
    private readonly IOperatingSystemProvider _operatingSystemProvider;

    private readonly IPermissionsManager _permissionsManager;

    private readonly Disposable _folderCleaner;

    private readonly IUserContext _userContext;

    private readonly IFileSystem _fileSystem;

    private readonly IExtendedLogger _logger;

    /// <summary>
    /// With no user context or permissions manager, Create only makes the directory.
    /// </summary>
    public DisposableFolder(string path, IExtendedLogger logger, IOperatingSystemProvider operatingSystemProvider, IFileSystem fileSystem)
    {
        _folderCleaner = new Disposable(DisposeFolder, logger);
        _operatingSystemProvider = operatingSystemProvider;
        _permissionsManager = null;
        _fileSystem = fileSystem;
        _userContext = null;
        _logger = logger;
        Path = path;
    }

    public DisposableFolder(
        string path,
        IExtendedLogger logger,
        IOperatingSystemProvider operatingSystemProvider,
        IUserContext userContext,
        IPermissionsManager permissionsManager,
        IFileSystem fileSystem)
    {
        Path = path;
        _logger = logger;
        _operatingSystemProvider = operatingSystemProvider;
        _folderCleaner = new Disposable(DisposeFolder, logger);
        _userContext = userContext;
        _permissionsManager = permissionsManager;
        _fileSystem = fileSystem;
    }

    public DisposableFolder Create()
    {
        _fileSystem.Directory.CreateDirectory(Path);
        if (_userContext is not null && _permissionsManager is not null)
        {
            _permissionsManager.AssignExclusivePermissions(Path, _userContext);
        }

        return this;
    }

    public string Path { get; }

    /// <summary>
    /// If the folder is missing, nothing runs and the one-shot cleaner stays armed, so a later
    /// Dispose can still delete a folder created in the meantime.
    /// </summary>
    public void Dispose()
    {
        if (_fileSystem.Directory.Exists(Path))
        {
            _folderCleaner.Dispose();
        }
    }

    /// <summary>
    /// On Windows, read-only files can make the recursive delete fail, so attributes are reset to
    /// Normal and the delete is retried. A second failure escapes to Disposable, which logs it.
    /// </summary>
    private void DisposeFolder()
    {
        var dirInfo = new DirectoryInfo(Path);
        try
        {
            dirInfo.Delete(true);
        }
        catch (Exception exception)
        {
            if (_fileSystem.Directory.Exists(Path) && _operatingSystemProvider.IsWindows())
            {
                ChangeFileAttributes(dirInfo);
                dirInfo.Delete(true);
            }
            else
            {
                _logger.Warning("Failed to delete " + Path, exception);
            }
        }
    }

    /// <summary>
    /// Walks subfolders recursively and changes only file attributes. Errors are logged and
    /// swallowed so that the retried delete still runs.
    /// </summary>
    private void ChangeFileAttributes(DirectoryInfo dirInfo)
    {
        try
        {
            var files = dirInfo.GetFiles();
            var dirs = dirInfo.GetDirectories();

            foreach (var file in files)
            {
                file.Attributes = FileAttributes.Normal;
            }

            foreach (var dir in dirs)
            {
                ChangeFileAttributes(dir);
            }
        }
        catch (Exception exception)
        {
            _logger.Warning("Failed to change file attributes in " + Path, exception);
        }
    }

    public override string ToString() => Path;
}
