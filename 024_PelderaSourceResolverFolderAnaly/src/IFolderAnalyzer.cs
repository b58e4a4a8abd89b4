using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;

namespace Peldera.SourceResolver.FolderAnalysis;

/// <summary>
/// Analyzes a project folder by extracting any supported compressed archives
/// (jars, wars, ears, zips, tgz/gz) and collecting a <see cref="FileMetadata"/> entry
/// per file (path, size and any fingerprints computed by the registered
/// <see cref="FingerprintCollectors.IFingerprintCollector"/> implementations).
///
/// <para>
/// Implementations are registered with the dependency-injection container
/// through an Autofac <c>AsImplementedInterfaces()</c> assembly scan.
/// </para>
/// </summary>
public interface IFolderAnalyzer
{
	/// <summary>
	/// Extracts compressed archives found under the project path and produces the
	/// metadata of every analyzable file.
	/// </summary>
	/// <param name="parameters">
	/// Per-run filtering patterns. Files matching
	/// <see cref="FolderAnalyzerParameters.UserExcludePattern"/> or
	/// <see cref="FolderAnalyzerParameters.ExcludePattern"/> are skipped;
	/// all other files are analyzed.
	/// </param>
	/// <returns>An awaitable collection of one <see cref="FileMetadata"/> per analyzed file.</returns>
	Task<ICollection<FileMetadata>> CollectFileMetadata(FolderAnalyzerParameters parameters);

	/// <summary>
	/// Extracts compressed archives and lists the files the analyzer would select,
	/// without computing any fingerprints or file metadata.
	/// </summary>
	/// <param name="parameters">Per-run filtering patterns, see <see cref="CollectFileMetadata"/>.</param>
	/// <returns>An awaitable enumerable of the paths of files selected for analysis.</returns>
	Task<IEnumerable<string>> CollectFilesList(FolderAnalyzerParameters parameters);
}
