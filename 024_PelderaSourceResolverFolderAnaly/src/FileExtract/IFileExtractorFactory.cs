namespace Peldera.SourceResolver.FolderAnalysis.FileExtract;

/// <summary>
/// Resolves the <see cref="IFileExtractor"/> able to handle a given archive file.
/// </summary>
public interface IFileExtractorFactory
{
	/// <summary>
	/// Returns the first extractor (in registration order) whose magic bytes
	/// match the file at <paramref name="archivePath"/>.
	/// </summary>
	/// <param name="archivePath">Absolute path to the candidate archive.</param>
	/// <returns>The matching extractor, or <c>null</c> if none of the registered extractors handle it.</returns>
	Task<IFileExtractor?> GetExtractor(string archivePath);
}
