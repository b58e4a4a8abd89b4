using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.TempFolderManagement;

/// <summary>
/// Thrown when the scan's temporary folder can't be created, so no resolver can run.
/// </summary>
public sealed class TempFolderCreationException : Exception
{
    public TempFolderCreationException(string folderPath, Exception innerException)
        : base($"Failed to create the temporary folder {folderPath}: {innerException.Message}", innerException)
    {
        FolderPath = folderPath;
    }

    public string FolderPath { get; }

    public void LogError(IExtendedLogger logger) =>
        logger.Error($"{Message}. Check that the temporary folder is writable (TMPDIR).", InnerException, new { FolderPath });
}
