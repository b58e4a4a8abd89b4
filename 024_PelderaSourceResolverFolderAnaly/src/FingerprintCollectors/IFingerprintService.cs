using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;

/// <summary>
/// Orchestrates the collection of <see cref="Fingerprint"/> instances by querying
/// every registered <see cref="IFingerprintCollector"/>.
/// 
/// Each collector decides per-file whether it applies via
/// <see cref="IFingerprintCollector.ShouldCollectFingerprints"/>, so the service only
/// needs to iterate the known collectors and gather every non-null result.
/// </summary>
public interface IFingerprintService
{
	/// <summary>
	/// Produces all applicable fingerprints for the file at the specified path.
	/// </summary>
	/// <param name="fullPath">Full path to the file to analyze.</param>
	/// <returns>An awaitable collection of every fingerprint produced by the applicable collectors; possibly empty if none apply or all fail.</returns>
	Task<IReadOnlyCollection<Fingerprint>> CollectFingerprintsAsync(string fullPath);
}
