/*
 * Gathers every fingerprint for one existing file by asking each injected collector whether the
 * path applies, then awaiting the applicable collectors one after another.
 */
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;

/// <inheritdoc />
public sealed class FingerprintService(IReadOnlyCollection<IFingerprintCollector> fingerprintCollectors) : IFingerprintService
{
	private static readonly IExtendedLogger Logger = LogManager.GetCurrentClassLogger();

	/// <inheritdoc />
	public async Task<IReadOnlyCollection<Fingerprint>> CollectFingerprintsAsync(string fullPath)
	{
		Ensure.NotNullOrWhitespace(nameof(fullPath), fullPath);
		Ensure.FileExists(fullPath);
		Logger.Debug($"Collecting fingerprints for \"{fullPath}\"", new { fullPath });
		var fingerprints = new List<Fingerprint>();

		// A path accepted by several collectors gets one fingerprint from each collector that
		// succeeds.
		foreach (var collector in fingerprintCollectors)
			if (collector.ShouldCollectFingerprints(fullPath))
			{
				Logger.Debug($"Collecting fingerprints of type {collector.FingerprintType}", new { fullPath, collector.FingerprintType });
				var fileFingerprint = await collector.CollectFileFingerprintAsync(fullPath);
				// A collector returns null when it could not read the file, so that failure drops
				// only that fingerprint type, not the whole result.
				if (fileFingerprint != null)
					fingerprints.Add(fileFingerprint);
			}

		return fingerprints;
	}
}
