using System.IO.Abstractions;
using ICSharpCode.SharpZipLib.Zip;

namespace Peldera.SourceResolver.FolderAnalysis.FileExtract.Extractors;

/// <summary>
/// Extracts <c>.zip</c>, <c>.jar</c>, <c>.war</c> and <c>.ear</c> archives (all share the ZIP container format)
/// with the "PK" magic bytes into the destination folder.
/// </summary>
public sealed class ZipFileExtractor(IFileSystem fileSystem) : BaseFileExtractor(fileSystem)
{
	private readonly FastZip _zipProvider = new();

	/// <summary>
	/// Extracts the ZIP container at <paramref name="archivePath"/> into <paramref name="extractedFolderPath"/>,
	/// optionally selecting entries by a regex <paramref name="filter"/>.
	/// </summary>
	/// <param name="archivePath">Absolute path to the zip archive.</param>
	/// <param name="extractedFolderPath">Absolute path to the destination folder (created by the extractor).</param>
	/// <param name="filter">Optional regex filter applied to entry names.</param>
	public override void Extract(string archivePath, string extractedFolderPath, string? filter = null)
	{
		_zipProvider.ExtractZip(archivePath, extractedFolderPath, filter);
	}

	/// <summary>
	/// Validates that the first two bytes of the stream match the ZIP magic number "PK" (0x50 0x4B).
	/// </summary>
	protected override bool ValidateMagicBytes(int read, byte[] buffer)
		=> read >= 2 && buffer[0] == 0x50 && buffer[1] == 0x4b;
}
