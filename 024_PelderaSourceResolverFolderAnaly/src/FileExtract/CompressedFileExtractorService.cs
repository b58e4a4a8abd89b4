using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.FolderAnalysis.FileExtract;

/// <inheritdoc />
public sealed class CompressedFileExtractorService(
	IScanArgumentsProvider scanArgumentsProvider,
	ISourceResolverConfiguration sourceResolverConfiguration,
	IFileExtractorFactory fileExtractorFactory,
	IFileSystem fileSystem,
	IExtendedLogger logger)
	: ICompressedFileExtractor
{
	private readonly IScanArguments _scanArguments = scanArgumentsProvider.GetScanArguments();
	private readonly ISourceResolverConfiguration _sourceResolverConfiguration = sourceResolverConfiguration;
	private readonly IFileExtractorFactory _fileExtractorFactory = fileExtractorFactory;
	private readonly IFileSystem _fileSystem = fileSystem;
	private readonly IExtendedLogger _logger = logger;

	/// <inheritdoc />
	public Task<ICollection<string>> ExtractArchives(string projectPath)
	{
		var depth = _scanArguments.ExtractDepth ?? _sourceResolverConfiguration.ExtractDepth;
		var extensions = _scanArguments.ExtractArchives ?? ParseEnvVariables(_sourceResolverConfiguration.ExtractArchives);
		_logger.Debug("Configured extensions: " + string.Join(',', extensions));
		_logger.Debug("Configured depth: " + depth);

		return ExtractArchivesRecursively(projectPath, depth, extensions);
	}

	private static List<string> ParseEnvVariables(string extensions)
		=> extensions.Split(',').Select(x => x.Trim()).ToList();

	/// <summary>
	/// Walks <paramref name="path"/> up to <paramref name="depth"/> levels, extracting each
	/// file whose name ends with one of the configured <paramref name="archivesExtensions"/>.
	/// Each extraction goes deeper into the newly produced folder one level at a time.
	/// A single failing extraction is logged and skipped; the rest of the tree keeps being explored.
	/// </summary>
	/// <returns>All folders created by this extraction pass (recursively), so callers can clean them up later.</returns>
	private async Task<ICollection<string>> ExtractArchivesRecursively(string path, int depth, IEnumerable<string> archivesExtensions)
	{
		if (depth <= 0 || !_fileSystem.Directory.Exists(path)) return [];

		var files = _fileSystem.Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).ToList();
		var pathsExtractedArchives = new List<string>();
		var archivesToExtract = ArchivesToExtract(archivesExtensions, files);
		foreach (var archive in archivesToExtract)
		{
			var extractedFolderPath = _fileSystem.Path.Combine(_fileSystem.Path.GetDirectoryName(archive) ?? string.Empty,
				_fileSystem.Path.GetFileNameWithoutExtension(archive));

			var directoryExistsBeforeExtract = _fileSystem.Directory.Exists(extractedFolderPath);

			try
			{
				_logger.Debug("Extracting: " + archive);
				if (!directoryExistsBeforeExtract)
				{
					pathsExtractedArchives.Add(extractedFolderPath);
					_logger.Debug("Scheduling folder removal for " + extractedFolderPath);
				}
				else
				{
					_logger.Debug(extractedFolderPath + " already exists folder removal will be skipped");
				}

				var extractor = await _fileExtractorFactory.GetExtractor(archive);
				if (extractor is null)
				{
					_logger.Warning(archive + " extraction is not supported");
					continue;
				}

				extractor.Extract(archive, extractedFolderPath);
				var extractChilds = (await ExtractArchivesRecursively(extractedFolderPath, depth - 1, archivesExtensions)).ToList();
				pathsExtractedArchives = pathsExtractedArchives.Concat(extractChilds).ToList();
			}
			catch (Exception exc)
			{
				_logger.Warning("Could not extract from file: " + archive, exc);
				if (_fileSystem.Directory.Exists(extractedFolderPath) && !directoryExistsBeforeExtract)
				{
					_fileSystem.Directory.Delete(extractedFolderPath, true);
				}
			}
		}

		return pathsExtractedArchives;
	}

	/// <summary>
	/// Selects every file that ends with one of the configured
	/// archive extensions (case-insensitive via <c>EndsWith</c>).
	/// </summary>
	private static List<string> ArchivesToExtract(IEnumerable<string> archivesExtensions, IEnumerable<string> filesInPath)
		=> archivesExtensions
			.SelectMany(archiveExtensions =>
				filesInPath.Where(s => s.EndsWith("." + archiveExtensions, StringComparison.InvariantCultureIgnoreCase)))
			.ToList();
}
