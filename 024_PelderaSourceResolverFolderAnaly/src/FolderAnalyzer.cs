/*
 * Builds per-file metadata for the project folder of the current project context. Archives are
 * extracted first, and the folders this creates are stored in the project context. The whole tree,
 * extracted contents included, is then listed and filtered by ShouldAnalyzeFile.
 * CollectFileMetadata feeds the remaining paths into a bounded dataflow block that measures and
 * fingerprints up to eight files at once. CollectFilesList stops after filtering.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.IO.Abstractions;
using System.Threading.Tasks.Dataflow;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.FolderAnalysis.FileExtract;
using Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;
using Peldera.SourceResolver.Infrastructure.Extensions;
using Peldera.SourceResolver.Infrastructure.PermissionsManagement;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

namespace Peldera.SourceResolver.FolderAnalysis;

/// <inheritdoc />
public sealed class FolderAnalyzer(
	ICompressedFileExtractor compressedFileExtractor,
	IProjectContextProvider projectContextProvider,
	IFingerprintService fingerprintService,
	IPermissionsManager permissionsManager,
	IUserContextProvider userContextProvider,
	IExtendedLogger logger,
	IFileSystem fileSystem)
	: IFolderAnalyzer
{
	private readonly ICompressedFileExtractor _compressedFileExtractor = compressedFileExtractor;
	private readonly IFingerprintService _fingerprintService = fingerprintService;
	private readonly IPermissionsManager _permissionsManager = permissionsManager;
	/// <summary>
	/// The project and user contexts are read once, at construction, so this instance does not see
	/// later changes made through the providers.
	/// </summary>
	private readonly IProjectContext _projectContext = projectContextProvider.GetProjectContext();
	private readonly IUserContext _userContext = userContextProvider.GetUserContext();
	private readonly IExtendedLogger _logger = logger;
	private readonly IFileSystem _fileSystem = fileSystem;

	/// <inheritdoc />
	public async Task<ICollection<FileMetadata>> CollectFileMetadata(FolderAnalyzerParameters parameters)
	{
		var projectPath = _projectContext.ProjectPath;
		Ensure.NotNullOrWhitespace(nameof(projectPath), projectPath);
		Ensure.DirectoryExists(projectPath);

		_logger.StartMessage(nameof(FolderAnalyzer), nameof(CollectFileMetadata), null, new { projectPath });

		// A ConcurrentBag is needed because up to eight AnalyzeFileAsync calls add to it at the
		// same time; its order does not follow the file order.
		var analyzedFiles = new ConcurrentBag<FileMetadata>();
		var fileAnalyzingBlock = CreateActionBlock(projectPath, analyzedFiles);

		var extractedFoldersPath = await _compressedFileExtractor.ExtractArchives(projectPath);
		var disposableFolders = new DisposableFolders(extractedFoldersPath, _logger, _fileSystem);
		// Both the add factory and the update factory return this run's instance, so any earlier
		// value under this key is replaced, not merged.
		_projectContext.AddOrUpdateContextValue("DELETE_EXTRACTED_FOLDERS", () => disposableFolders,
			(_) => disposableFolders);

		// Permissions are assigned only when extraction created at least one new folder; with an
		// empty list this step is skipped.
		if (extractedFoldersPath.Count > 0) await _permissionsManager.AssignExclusivePermissions(projectPath, _userContext);

		var filesList = _fileSystem.Directory.GetFiles(projectPath, "*.*", SearchOption.AllDirectories).Where(s => ShouldAnalyzeFile(s, parameters)).ToList();
		_logger.Info($"Found a total of {filesList.Count} files to analyze");

		// The block's BoundedCapacity is 1,000, so SendAsync waits while the queue is full, which
		// limits how many paths are buffered at once.
		await filesList.ForEachAsync(async filename => { await fileAnalyzingBlock.SendAsync(filename); });

		// Awaited after every send, so the bag is read only after the block has finished
		// processing.
		await fileAnalyzingBlock.CompleteAndWaitAsync();
		_logger.FinishMessage(nameof(FolderAnalyzer), nameof(CollectFileMetadata), null, new { projectPath, filesFound = analyzedFiles.Count });
		return analyzedFiles.ToImmutableList();
	}

	/// <inheritdoc />
	public async Task<IEnumerable<string>> CollectFilesList(FolderAnalyzerParameters parameters)
	{
		var projectPath = _projectContext.ProjectPath;
		Ensure.NotNullOrWhitespace(nameof(projectPath), projectPath);
		Ensure.DirectoryExists(projectPath);
		_logger.StartMessage(nameof(FolderAnalyzer), nameof(CollectFilesList), null, new { projectPath });

		// Same extraction and context registration as CollectFileMetadata, but no permissions are
		// assigned and no fingerprints are computed.
		var extractedFoldersPath = await _compressedFileExtractor.ExtractArchives(projectPath);
		var disposableFolders = new DisposableFolders(extractedFoldersPath, _logger, _fileSystem);
		_projectContext.AddOrUpdateContextValue("DELETE_EXTRACTED_FOLDERS", () => disposableFolders,
			(_) => disposableFolders);

		var filesList = _fileSystem.Directory.GetFiles(projectPath, "*.*", SearchOption.AllDirectories).Where(s => ShouldAnalyzeFile(s, parameters)).ToList();
		_logger.Info($"Found a total of {filesList.Count} files to analyze");
		return filesList;
	}

	/// <summary>
	/// Any failure is logged and the file is left out, so the result can be shorter than the
	/// filtered list. For scanPath /p and file /p/lib/a.jar, the stored path is lib/a.jar.
	/// </summary>
	private async Task AnalyzeFileAsync(string fullFilePath, string scanPath, ConcurrentBag<FileMetadata> outputBag)
	{
		try
		{
			_logger.Debug($"Analyzing file: {fullFilePath}");
			var relativePath = _fileSystem.Path.GetRelativePath(scanPath, fullFilePath);
			var fileLength = _fileSystem.FileInfo.New(fullFilePath).Length;

			var fingerprints = await _fingerprintService.CollectFingerprintsAsync(fullFilePath);

			var fileMetadata = new FileMetadata(relativePath, fileLength, fingerprints);

			outputBag.Add(fileMetadata);
		}
		catch (Exception ex)
		{
			_logger.Error($"Could not analyze file: {fullFilePath}", ex);
		}
	}

	/// <summary>
	/// Exclusions are checked before inclusion, so a path matching both ExcludePattern and
	/// IncludePattern is skipped. An unmatched path also returns true, so IncludePattern only
	/// changes the log message.
	/// </summary>
	private bool ShouldAnalyzeFile(string fullPath, FolderAnalyzerParameters folderAnalyzerParameters)
	{
		if (folderAnalyzerParameters.UserExcludePattern.IsMatchingAnyPattern(fullPath))
		{
			_logger.Debug($"FolderAnalyzer excluded {fullPath} by user excluded patterns");
			return false;
		}

		if (folderAnalyzerParameters.ExcludePattern.IsMatchingAnyPattern(fullPath))
		{
			_logger.Debug($"FolderAnalyzer excluded {fullPath} by const excluded patterns");
			return false;
		}

		if (folderAnalyzerParameters.IncludePattern.IsMatchingAnyPattern(fullPath))
		{
			_logger.Debug($"FolderAnalyzer included {fullPath} by const include patterns");
			return true;
		}

		_logger.Debug($"FolderAnalyzer included {fullPath} by unmatching any patterns");
		return true;
	}

	private ActionBlock<string> CreateActionBlock(string scanPath, ConcurrentBag<FileMetadata> outputBag)
		=> new ActionBlock<string>(async s => { await AnalyzeFileAsync(s, scanPath, outputBag); },
			new ExecutionDataflowBlockOptions
			{
				BoundedCapacity = 1_000,
				MaxDegreeOfParallelism = 8
			});
}
