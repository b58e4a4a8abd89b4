using System.IO.Abstractions;

namespace Peldera.SourceResolver.FolderAnalysis.FileExtract.Extractors;

/// <summary>
/// Shared base behaviour for <see cref="IFileExtractor"/> implementations.
/// </summary>
/// <remarks>
/// Subclasses own the actual file extraction logic and supply a magic-byte check;
/// this base exposes a uniform <c>CanExtract</c> reusing <see cref="ValidateMagicBytes"/>,
/// so concrete extractors stay decoupled and independent of one another.
/// </remarks>
public abstract class BaseFileExtractor(IFileSystem fileSystem) : IFileExtractor
{
	private readonly IFileSystem _fileSystem = fileSystem;

	/// <summary>
	/// Extracts <paramref name="archivePath"/> into <paramref name="extractedFolderPath"/>.
	/// </summary>
	/// <param name="archivePath">Absolute path to the archive file.</param>
	/// <param name="extractedFolderPath">Absolute path to the destination folder (created by the extractor).</param>
	/// <param name="filter">Optional regex filter applied to entry names when supported.</param>
	public abstract void Extract(string archivePath, string extractedFolderPath, string? filter = null);

	/// <summary>
	/// Checks whether the file at <paramref name="archivePath"/> can be handled by this extractor
	/// by reading its first two bytes and comparing them with the archive's magic bytes.
	/// </summary>
	/// <param name="archivePath">Absolute path to the candidate archive.</param>
	/// <returns><c>true</c> if the magic bytes match this extractor; otherwise <c>false</c>.</returns>
	public async Task<bool> CanExtract(string archivePath)
	{
		var buffer = new byte[2];
		await using FileSystemStream stream = _fileSystem.File.OpenRead(archivePath);
		var read = await stream.ReadAsync(buffer.AsMemory());
		return ValidateMagicBytes(read, buffer);
	}

	/// <summary>
	/// Validates the magic bytes read from the start of an archive file.
	/// </summary>
	/// <param name="read">Number of bytes actually read from the stream.</param>
	/// <param name="buffer">Buffer containing up to two bytes read from the archive.</param>
	/// <returns><c>true</c> if the bytes identify the concrete archive format; otherwise <c>false</c>.</returns>
	protected abstract bool ValidateMagicBytes(int read, byte[] buffer);
}
