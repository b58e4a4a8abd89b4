using System.IO.Abstractions;
using Peldera.FileHashing.Extensions;
using Peldera.FileHashing.FileHashesCalculator;
using Peldera.FileHashing.FileHashesCalculator.FileCleaners;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;

/// <summary>
/// Fingerprints <c>*.js</c> files by a hash of their content with all comments
/// and whitespace removed, making the fingerprint insensitive to formatting changes.
/// </summary>
public sealed class JavascriptSha1Collector(
	IFileSystem fileSystem,
	IFileHashesCalculator fileHashesCalculator,
	IExtendedLogger logger)
	: FingerprintCollectorBase(
		new ScanFilePattern("*.js"),
		FingerprintType.JavascriptSha1,
		fileSystem,
		logger)
{
	private readonly IFileHashesCalculator _fileHashesCalculator = fileHashesCalculator;

	/// <summary>
	/// Reads the full stream, strips comments/spaces for the JavaScript file type,
	/// and computes the resulting hash as a fingerprint.
	/// </summary>
	/// <param name="fileStream">Stream positioned at the start of the JavaScript file content.</param>
	/// <returns>A <see cref="FingerprintType.JavascriptSha1"/> fingerprint holding the cleaned-content hash.</returns>
	protected override async Task<Fingerprint?> CollectFingerprintForFileStreamAsync(Stream fileStream)
	{
		var fingerprint = new Fingerprint
		{
			Value = _fileHashesCalculator.CalculateCommentlessAndSpacelessFileHash(await fileStream.ToBytesAsync(),
				FileType.JavaScript),
			Type = FingerprintType
		};
		return fingerprint;
	}
}
