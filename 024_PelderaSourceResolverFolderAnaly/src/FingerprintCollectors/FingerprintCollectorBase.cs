using System.IO.Abstractions;
using System.Text.RegularExpressions;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata.Fingerprints;

namespace Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;

/// <summary>
/// Template-method base for all concrete fingerprint collectors.
/// 
/// Subclasses declare which glob pattern they accept (<see cref="CollectionPattern"/>),
/// which <see cref="FingerprintType"/> they produce, and how to turn a file stream
/// into a <see cref="Fingerprint"/> via <see cref="CollectFingerprintForFileStreamAsync"/>.
/// </summary>
/// <remarks>
/// The base owns the shared concern of safely opening and disposing the file stream,
/// and of logging and swallowing read failures (including a file locked by another process)
/// so that a single unreadable file never aborts a whole scan.
/// </remarks>
public abstract class FingerprintCollectorBase(ScanFilePattern collectionPattern, FingerprintType fingerprintType, IFileSystem fileSystem, IExtendedLogger logger) : IFingerprintCollector
{
	private const string FileLockedExceptionPattern = @"The process cannot access the file '.*' because it is being used by another process";

	private readonly ScanFilePattern _collectionPattern = collectionPattern;
	private readonly IFileSystem _fileSystem = fileSystem;
	private readonly IExtendedLogger _logger = logger;

	/// <summary>
	/// Returns <see langword="true"/> when this collector is willing to handle the given file.
	/// </summary>
	/// <param name="filePath">Full path to the candidate file.</param>
	public bool ShouldCollectFingerprints(string filePath)
	{
		Ensure.NotNullOrWhitespace(nameof(filePath), filePath);

		return _collectionPattern.IsMatchingAnyPattern(filePath);
	}

	/// <inheritdoc />
	public FingerprintType FingerprintType { get; } = fingerprintType;

	/// <summary>
	/// Opens the file at <paramref name="filePath"/> and produces its fingerprint.
	/// </summary>
	/// <remarks>
	/// The stream is always disposed. Failures while reading are logged
	/// as warnings and produce a <see langword="null"/> result instead of propagating.
	/// </remarks>
	/// <param name="filePath">Full path to the file to fingerprint.</param>
	/// <returns>The produced fingerprint, or <see langword="null"/> if the file could not be read.</returns>
	public async Task<Fingerprint?> CollectFileFingerprintAsync(string filePath)
	{
		Ensure.NotNullOrWhitespace(nameof(filePath), filePath);
		Ensure.FileExists(filePath);

		try
		{
			await using var fileStream = _fileSystem.File.OpenRead(filePath);
			return await CollectFingerprintForFileStreamAsync(fileStream);
		}
		catch (IOException ioExc) when (Regex.Match(ioExc.Message, FileLockedExceptionPattern).Success)
		{
			_logger.Warning($"File locked {filePath}", ioExc);
			return null;
		}
		catch (Exception exc)
		{
			_logger.Warning($"Error processing file {filePath}", exc);
			return null;
		}
	}

	/// <summary>
	/// Converts an opened, readable file stream into a fingerprint.
	/// </summary>
	/// <param name="fileStream">
	/// The stream is owned by <see cref="CollectFileFingerprintAsync"/>: implementations
	/// must not dispose it.
	/// </param>
	protected abstract Task<Fingerprint?> CollectFingerprintForFileStreamAsync(Stream fileStream);
}
