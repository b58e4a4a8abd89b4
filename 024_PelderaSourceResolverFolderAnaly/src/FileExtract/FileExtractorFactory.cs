/*
 * Picks the extractor for an archive by probing the injected extractors in enumeration order; the
 * first whose CanExtract is true wins, and null means none matched.
 */
namespace Peldera.SourceResolver.FolderAnalysis.FileExtract;

/// <inheritdoc />
public class FileExtractorFactory(IEnumerable<IFileExtractor> fileExtractors) : IFileExtractorFactory
{
	private readonly IEnumerable<IFileExtractor> _fileExtractors = fileExtractors;

	/// <inheritdoc />
	public async Task<IFileExtractor?> GetExtractor(string archivePath)
	{
		foreach (var fileExtractor in _fileExtractors)
			if (await fileExtractor.CanExtract(archivePath))
				return fileExtractor;

		return null;
	}
}
