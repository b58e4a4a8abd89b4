/*
 * Wraps file operations over an IFileSystem abstraction with mixed failure policies: reads of a
 * missing file return an empty string, delete, move, restore and directory creation log a warning
 * and swallow errors, while decompression logs and rethrows. Several writers create the parent
 * directory first.
 */
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using System;
using System.IO.Abstractions;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.GZip;

using System.Text;

namespace Peldera.SourceResolver.Infrastructure.FileSystem;

public static class FileExtensions
{
    public static string ReadFile(this IFileSystem fileSystem, string filePath, IExtendedLogger logger)
    {
        // Null or empty paths are rejected up front; a missing file is only logged at info level
        // and yields an empty string, so callers cannot tell it apart from an empty file.
        Ensure.NotNullOrEmpty(nameof(filePath), filePath);

        if (fileSystem.File.Exists(filePath))
        {
            return fileSystem.File.ReadAllText(filePath);
        }

        logger.Info($"The file {filePath} was not found!");
        return string.Empty;
    }

    public static async Task<string> ReadFileAsync(this IFileSystem fileSystem, string filePath, IExtendedLogger logger, CancellationToken cancellationToken)
    {
        Ensure.NotNullOrEmpty(nameof(filePath), filePath);

        if (fileSystem.File.Exists(filePath))
        {
            return await fileSystem.File.ReadAllTextAsync(filePath, cancellationToken);
        }

        logger.Info($"The file {filePath} was not found!");
        return string.Empty;
    }

    public static void DeleteFile(this IFileSystem fileSystem, string filePath, IExtendedLogger logger)
    {
        try
        {
            fileSystem.File.Delete(filePath);
        }
        catch (Exception e)
        {
            logger.Warning($"Failed to delete the file {filePath} due to an error", e);
        }
    }

    public static async Task RestoreContentAsync(
        this IFileSystem fileSystem,
        string filePath,
        string fileContent,
        IExtendedLogger logger,
        CancellationToken cancellationToken)
    {
        Ensure.NotNullOrEmpty(nameof(filePath), filePath);

        try
        {
            // Null or empty content deletes the file instead of writing an empty one; DeleteFile
            // logs its own failures, so nothing is rethrown.
            if (string.IsNullOrEmpty(fileContent))
            {
                DeleteFile(fileSystem, filePath, logger);
                return;
            }

            // CreateText overwrites any existing file and writes UTF-8 without a byte order mark.
            await using var fileStream = fileSystem.File.CreateText(filePath);

            await fileStream.WriteAsync(fileContent);
            fileStream.Close();
        }
        catch (Exception e)
        {
            logger.Warning($"Failed to restore original content to {filePath} due to an error", e);
        }
    }

    public static async Task RemoveBomEncode(this IFileSystem fileSystem, string filePath, CancellationToken cancellationToken = default)
    {
        // ReadAllText detects and drops a leading byte order mark, and the rewrite uses
        // UTF8Encoding(false), which emits none.
        var content = await fileSystem.File.ReadAllTextAsync(filePath, cancellationToken);
        await fileSystem.File.WriteAllTextAsync(filePath, content, new UTF8Encoding(false), cancellationToken);
    }

    public static async Task DecompressStream(this IFileSystem fileSystem, IExtendedLogger logger, System.IO.Stream stream, string filePath)
    {
        Ensure.NotNull(nameof(stream), stream);

        try
        {
            await using var fileStream = fileSystem.File.Create(filePath);
            // The true flag makes GZip close the streams it was given once decompression
            // completes.
            GZip.Decompress(stream, fileStream, true);
        }
        catch (Exception e)
        {
            logger.Warning($"Failed to decompress stream to {filePath} due to an error", e);
            throw;
        }
    }

    public static async Task WriteFileAsync(this IFileSystem fileSystem, string filePath, string content, CancellationToken cancellationToken)
    {
        Ensure.NotNullOrEmpty(nameof(filePath), filePath);
        await fileSystem.File.WriteAllTextAsync(filePath, content, cancellationToken);
    }

    public static void CreateFile(this IFileSystem fileSystem, string filePath)
    {
        // Only the parent directory is created, not the file itself; Directory is null for a root
        // path, which the null check skips.
        fileSystem.FileInfo.New(filePath).Directory?.Create();
    }

    public static void WriteFile(this IFileSystem fileSystem, string filePath, string fileContent)
    {
        Ensure.NotNullOrEmpty(nameof(filePath), filePath);
        // Empty content is rejected here, unlike WriteFileAsync, which accepts it.
        Ensure.NotNullOrEmpty(nameof(fileContent), fileContent);

        CreateFile(fileSystem, filePath);
        fileSystem.File.WriteAllText(filePath, fileContent);
    }

    public static long FileSize(this IFileSystem fileSystem, string filePath)
    {
        // Length throws if the file does not exist.
        return fileSystem.FileInfo.New(filePath).Length;
    }

    public static void MoveFile(this IFileSystem fileSystem, string originFilePath, string destFilePath, IExtendedLogger logger)
    {
        try
        {
            fileSystem.File.Move(originFilePath, destFilePath);
        }
        catch (Exception e)
        {
            logger.Warning($"Failed to move the file from {originFilePath} to {destFilePath} due to an error", e);
        }
    }

    public static async Task CopyTo(this IFileSystem fileSystem, System.IO.Stream stream, string dstPath, CancellationToken cancellationToken)
    {
        var file = fileSystem.FileInfo.New(dstPath);
        file.Directory?.Create();
        // Create truncates an existing file at the destination; the source is copied from its
        // current position, not rewound.
        await using var fileStream = file.Create();
        await stream.CopyToAsync(fileStream, cancellationToken);
    }

    public static void CreateDirectory(this IFileSystem fileSystem, IExtendedLogger logger, string path)
    {
        try
        {
            fileSystem.Directory.CreateDirectory(path);
        }
        catch (Exception e)
        {
            logger.Warning($"Failed to create {path}", e);
        }
    }

    public static bool DoesFileExistInSameFolder(this IFileSystem fileSystem, string file1FullPath, string file2Name)
    {
        // A path with no directory part, such as a bare file name, gives an empty directory, so
        // the second name is checked relative to the current directory.
        var referringFileDirectory = fileSystem.Path.GetDirectoryName(file1FullPath) ?? string.Empty;
        var referredFileFullPath = fileSystem.Path.Combine(referringFileDirectory, file2Name);
        return fileSystem.File.Exists(referredFileFullPath);
    }
}
