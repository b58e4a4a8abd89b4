/*
 * Runs an offline scan of a local folder. Dependency resolution runs alongside container image
 * resolution, which happens only when a container results path is given. Their results are written
 * as JSON files, an optional SAST result is written as text, and the dependency results are then
 * checked for failures. The container-scan flag is read from the scan arguments and cleared on
 * them before the dependency resolver receives them. Each save step creates a missing parent
 * folder and turns permission errors into ScanExecutionException with an insufficient-permissions
 * code.
 */
using ImageResolver;
using ImageResolver.Domain;
using ImageResolver.Domain.FileExtractors.FilesExtractor;
using ImageResolver.Domain.Models;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.Json;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using ScaAppClient;
using ScaResolver.ScanExecutor.Sast;
using System;

namespace ScaResolver.ScanExecutor;

public sealed class OfflineScanExecutor
{
    private readonly IExtendedLogger _logger;
    private readonly ISastService _sastService;
    private readonly ISourceResolver _sourceResolver;
    private readonly ICustomConverter _customConverter;
    private readonly IImageSourceCodeResolver _imageSourceCodeResolver;
    private readonly IFilesExtractor _filesExtractor;

    public OfflineScanExecutor(
        ICustomConverter customConverter,
        ISourceResolver sourceResolver,
        ISastService sastService,
        IExtendedLogger logger,
        IImageSourceCodeResolver imageSourceCodeResolver,
        IFilesExtractor filesExtractor)
    {
        _logger = logger;
        _imageSourceCodeResolver = imageSourceCodeResolver;
        _filesExtractor = filesExtractor;
        _sastService = sastService;
        _sourceResolver = sourceResolver;
        _customConverter = customConverter;
    }

    /// <summary>
    /// Returns Done with the scan id when it reaches the end; failures surface as exceptions,
    /// including a manifest failure when breakOnManifestFailure is set.
    /// </summary>
    public async Task<ScaAppResult> ScanProject(
        string scanPath,
        string outputFilePath,
        bool breakOnManifestFailure,
        ScanArguments scanArguments,
        SastScanArguments sastScanArguments,
        IPrivateDependencyInfo privateDependencyInfo,
        string containerResultsPath)
    {
        Ensure.NotNull(nameof(scanArguments), scanArguments);

        // The flag is kept here because the next line clears it on the arguments object, which the
        // caller also holds and which goes to the dependency resolver.
        bool isContainerScanningEnabled = scanArguments.EnableContainerScan;

        scanArguments.EnableContainerScan = false;

        // Stays null when no container results path is given; it is read below only under that
        // same condition.
        Task<ContainerResolution>? imageResolverTask = null;

        List<Task> parallelTasks = [];
        // Container files are collected only when results will be saved; with container scanning
        // off the task still runs but yields an empty ContainerResolution, which is then saved.
        if (!containerResultsPath.IsNullOrEmpty())
        {
            IEnumerable<string> dockerfiles = _filesExtractor.ExtractDockerfilesPaths(scanPath);
            IEnumerable<string> settingsFiles = _filesExtractor.ExtractDockerfilesEnvPaths(scanPath);
            IEnumerable<string> dockerComposePath = _filesExtractor.ExtractDockerComposeFilesPaths(
                scanPath,
                scanArguments.ExcludePatterns.Patterns
            );
            IEnumerable<string> helmFiles = _filesExtractor.ExtractHelmTemplateFilePaths(
                scanPath,
                scanArguments.ExcludePatterns.Patterns
            );
            imageResolverTask = GetContainerResolutionResult(
                scanPath,
                scanArguments,
                isContainerScanningEnabled,
                dockerfiles,
                settingsFiles,
                dockerComposePath,
                helmFiles
            );
            parallelTasks.Add(imageResolverTask);
        }

        // Started without awaiting, so dependency and container resolution overlap.
        Task<ScanResult> sourceResolverTask = _sourceResolver.ScanProjectAsync(
            scanPath,
            scanArguments.InternalExecutionId,
            scanArguments,
            privateDependencyInfo
        );
        parallelTasks.Add(sourceResolverTask);

        // If either task faults, this await rethrows and nothing is saved.
        await Task.WhenAll(parallelTasks);

        // Evidence is written before validation, so the file exists even when validation throws
        // below; an empty or whitespace output path skips saving.
        SaveEvidenceResults(
            sourceResolverTask.Result.SourceResolverResult,
            outputFilePath
        );

        if (!containerResultsPath.IsNullOrEmpty())
        {
            SaveContainerResults(imageResolverTask!.Result, containerResultsPath);
        }

        // The SAST scan starts only after both other tasks finish and only when a result path is
        // set; it returns an empty string on failure, so an empty file can be written.
        if (!string.IsNullOrEmpty(sastScanArguments.SastResultPath))
        {
            SaveSastResults(
                await _sastService.ScanSastScanAsync(sastScanArguments, scanPath),
                sastScanArguments.SastResultPath
            );
        }

        // Runs last so every report is on disk before a manifest failure can abort the scan.
        ValidateSourceResolverResult(
            sourceResolverTask.Result.SourceResolverResult,
            breakOnManifestFailure
        );

        // The returned id comes from the resolver's scan metadata rather than from the
        // scanArguments passed in.
        return new ScaAppResult
        {
            ScanId = sourceResolverTask.Result.SourceResolverResult.ScanMetadata.ScanArguments.ScanId,
            ScanStatusCode = ScanStatusCode.Done
        };
    }

    /// <summary>
    /// Builds a scan model from the collected file lists and the images named in the arguments,
    /// then asks the image resolver to extract images and resolve packages. A valid response
    /// returns its result after logging counts; an invalid one logs the error and returns null.
    /// </summary>
    private async Task<ContainerResolution?> GetContainerResolutionResult(
        string scanPath,
        IScanArguments scanArguments,
        bool isContainerScanningEnabled,
        IEnumerable<string>? dockerfiles = null,
        IEnumerable<string>? settingsFiles = null,
        IEnumerable<string>? dockerComposeFiles = null,
        IEnumerable<string>? helmFiles = null)
    {
        // Returns an empty, non-null resolution when container scanning is off, so the caller
        // still has something to save.
        if (!isContainerScanningEnabled)
        {
            return new ContainerResolution();
        }

        ImageResolver.Domain.ScaResolver.SourceCodeScanModel sourceCodeScanModel = new()
        {
            ScanId = scanArguments.ScanId,
            TenantId = scanArguments.TenantId,
            ProjectFolderPath = scanPath,
            InputFilesToScan = new InputFilesToScan
            {
                AnalyzedDockerfiles = dockerfiles,
                AnalyzedSettingsFiles = settingsFiles,
                AnalyzeDockerComposeFiles = dockerComposeFiles,
                AnalyzeHelmFiles = helmFiles,
            },
            Images = scanArguments.ContainersImages
        };

        ImagesSourceCodeResolverResponse response = await _imageSourceCodeResolver.ExtractImagesAndResolvePackages(sourceCodeScanModel);
        if (response.IsValid)
        {
            // The counts use null-conditional access, so a missing result or list logs null
            // instead of throwing.
            _logger.Info("Containers Resolution finished successfully", new
            {
                ScannedContainers = response.Result?.ContainerImages?.Count,
                ScannedOSPackages = response.Result?.ContainerPackages?.Count,
            });

            return response.Result;
        }

        _logger.Error(response.Error, response.Exception);
        return null;
    }

    private void SaveEvidenceResults(SourceResolverResult? sourceResolverResult, string saveEvidencePath)
    {
        if (string.IsNullOrWhiteSpace(saveEvidencePath)) {
            return;
        }

        try
        {
            // GetDirectoryName returns an empty string for a bare file name, which needs no folder.
            string? directoryName = Path.GetDirectoryName(saveEvidencePath);
            if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            _customConverter.SerializeToJsonFile(sourceResolverResult, saveEvidencePath).Await();
        }
        catch (UnauthorizedAccessException ex)
        {
            throw new ScanExecutionException("Cannot save evidence report, not enough permissions for the path: "
                                             + saveEvidencePath, ErrorCodes.InsufficientPermissions, ex);
        }
    }

    /// <summary>
    /// Writes the SAST text as it is, replacing any existing file, with the same folder and
    /// permission handling as the JSON saves.
    /// </summary>
    private static void SaveSastResults(string sastResult, string sastResultsFilePath)
    {
        if (string.IsNullOrWhiteSpace(sastResultsFilePath))
        {
            return;
        }

        try
        {
            string? directoryName = Path.GetDirectoryName(sastResultsFilePath);
            if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            File.WriteAllText(sastResultsFilePath, sastResult);
        }
        catch (UnauthorizedAccessException ex)
        {
            throw new ScanExecutionException("Cannot save sast results, not enough permissions for the path: "
                                             + sastResultsFilePath, ErrorCodes.InsufficientPermissions, ex);
        }
    }

    private void SaveContainerResults(ContainerResolution? containerResolution, string saveContainersPath)
    {
        if (string.IsNullOrWhiteSpace(saveContainersPath))
        {
            return;
        }

        try
        {
            string? directoryName = Path.GetDirectoryName(saveContainersPath);
            if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            _customConverter.SerializeToJsonFile(containerResolution, saveContainersPath).Await();
        }
        catch (UnauthorizedAccessException ex)
        {
            throw new ScanExecutionException("Cannot save containers report, not enough permissions for the path: "
                                             + saveContainersPath, ErrorCodes.InsufficientPermissions, ex);
        }
    }

    /// <summary>
    /// Throws only when some manifest failed and the caller asked to break on such failures;
    /// otherwise failures are only logged by the validator.
    /// </summary>
    private void ValidateSourceResolverResult(SourceResolverResult sourceResolverResult, bool breakOnManifestFailure)
    {
        bool invalidResults = sourceResolverResult.SourceResolverResultIsIncomplete(_logger);

        if (invalidResults && breakOnManifestFailure)
        {
            throw new ScanExecutionException("Failed to resolve dependencies for some package manager.", ErrorCodes.PackageManagerError);
        }
    }
}

public static class SourceResolverResultValidator
{
    /// <summary>
    /// Logs a warning for each failing package manager file and returns true if there was at least
    /// one. For example, results with PartialResults and with another status give one warning and
    /// true, and an empty result list gives false.
    /// </summary>
    public static bool SourceResolverResultIsIncomplete(this SourceResolverResult result, IExtendedLogger logger)
    {
        List<string> invalidResults = [];
        foreach (DependencyResolutionResult dependencyResolutionResult in result.DependencyResolutionResults)
        {
            if (IsFailedResolverStatus(dependencyResolutionResult.DependencyResolverStatus))
            {
                logger.Warning($"The {dependencyResolutionResult.PackageManagerFile} file has a resolution error [{dependencyResolutionResult.DependencyResolverStatus}]");
                invalidResults.Add(dependencyResolutionResult.PackageManagerFile);
            }
        }

        return !invalidResults.IsNullOrEmpty();
    }

    /// <summary>
    /// True for FailedToResolve, PartialResults, VulnerabilityDbError and MissingLicenseDb; any other
    /// status is treated as resolved.
    /// </summary>
    private static bool IsFailedResolverStatus(DependencyResolverStatus dependencyResolverStatus)
    {
        return dependencyResolverStatus is
            DependencyResolverStatus.FailedToResolve
            or DependencyResolverStatus.PartialResults
            or DependencyResolverStatus.VulnerabilityDbError
            or DependencyResolverStatus.MissingLicenseDb;
    }
}
