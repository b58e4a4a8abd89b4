using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;

/// <summary>
/// Strategy for producing a <see cref="Fingerprint"/> for files matching a specific pattern.
/// 
/// Concrete collectors only deal with one <see cref="FingerprintType"/> each and decide
/// per-file whether they apply, so that multiple collectors can coexist over the same
/// files without coupling their logic.
/// </summary>
public interface IFingerprintCollector
{
	/// <summary>
	/// The fingerprint type this collector produces.
	/// </summary>
	FingerprintType FingerprintType { get; }

	/// <summary>
	/// Opens the file at <paramref name="filePath"/> and produces its fingerprint.
	/// </summary>
	/// <param name="filePath">Full path to the file to fingerprint.</param>
	/// <returns>The produced fingerprint, or <see langword="null"/> if the file could not be read.</returns>
	Task<Fingerprint?> CollectFileFingerprintAsync(string filePath);

	/// <summary>
	/// Returns <see langword="true"/> when this collector is willing to handle the given file.
	/// </summary>
	/// <param name="filePath">Full path to the candidate file.</param>
	bool ShouldCollectFingerprints(string filePath);
}
