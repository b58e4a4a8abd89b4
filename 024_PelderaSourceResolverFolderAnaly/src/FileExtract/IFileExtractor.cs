namespace Peldera.SourceResolver.FolderAnalysis.FileExtract;

/// <summary>
/// Strategy for extracting a single concrete archive format (zip family, gz, ...).
/// </summary>
/// <remarks>
/// Each concrete extractor declares its own magic bytes via its
/// (implementation-specific) <c>ValidateMagicBytes</c> method; this shared interface only
/// exposes the two operations every extractor supports: detect (<see cref="CanExtract"/>) and
/// extract (<see cref="Extract"/>).
///
/// All implementations share behaviour through <see cref="Extractors.BaseFileExtractor"/>
/// and are registered as an <see cref="IEnumerable{T}"/> consumed by
/// <see cref="IFileExtractorFactory"/> (see the FolderAnalysis module registrar
/// for the scan-based binding).
/// </remarks>
public interface IFileExtractor
{
	/// <summary>
	/// Checks whether this extractor can handle the archive at <paramref name="archivePath"/>
	/// by reading its first two bytes and comparing them with its magic bytes.
	/// </summary>
	/// <param name="archivePath">Absolute path to the candidate archive.</param>
	/// <returns><c>true</c> if this extractor supports the file; otherwise <c>false</c>.</returns>
	Task<bool> CanExtract(string archivePath);

	/// <summary>
	/// Extracts <paramref name="archivePath"/> into <paramref name="extractedFolderPath"/>.
	/// </summary>
	/// <param name="archivePath">Absolute path to the archive file.</param>
	/// <param name="extractedFolderPath">Absolute path to the destination folder (created by the extractor).</param>
	/// <param name="filter">Optional regex filter applied to entry names when supported.</param>
	void Extract(string archivePath, string extractedFolderPath, string? filter = null);
}
