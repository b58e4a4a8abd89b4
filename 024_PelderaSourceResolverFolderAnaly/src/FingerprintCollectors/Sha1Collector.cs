using System.IO.Abstractions;
using Peldera.FileHashing.Extensions;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;

/// <summary>
/// Fingerprints every file with a raw SHA1 hash of its full byte content.
/// This is the generic fallback collector that applies to all paths.
/// </summary>
public sealed class Sha1Collector(IFileSystem fileSystem, IExtendedLogger logger)
	: FingerprintCollectorBase(
		new ScanFilePattern("*"),
		FingerprintType.Sha1,
		fileSystem,
		logger)
{
	/// <summary>
	/// Reads the full stream and computes the SHA1 hash of its bytes.
	/// </summary>
	/// <param name="fileStream">Stream positioned at the start of the file content.</param>
	/// <returns>A <see cref="FingerprintType.Sha1"/> fingerprint holding the hash.</returns>
	protected override async Task<Fingerprint?> CollectFingerprintForFileStreamAsync(Stream fileStream)
	{
		var fingerprint = new Fingerprint
		{
			Value = (await fileStream.ToBytesAsync()).CalculateSha1(),
			Type = FingerprintType
		};
		return fingerprint;
	}
}
