/*
 * Runs a project's dependency scan alongside SAST and container-image resolution, then sends the
 * combined results to a remote risk-analysis service, or replays results saved as files by an
 * earlier run. ScanProjectAsync either stays local, saving the evidence and container output and
 * returning a bare Done result, or gets the project id, runs the three scans concurrently,
 * validates them, attaches manifest files and calls AnalyzeRiskAsync. UploadScanFromFileAsync
 * feeds AnalyzeRiskAsync from JSON and text files instead of scanning. After either analysis call
 * returns Done, the same steps fill in the report summary, warnings, a browser link and the policy
 * evaluation. Authentication, when credentials are given, is awaited before any other service
 * call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ImageResolver;
using ImageResolver.Domain;
using ImageResolver.Domain.FileExtractors.FilesExtractor;
using ImageResolver.Domain.Models;
using ImageResolver.Domain.ScaResolver;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Infrastructure.Json;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using ScaAppClient;
using ScaAppClient.ServiceClients.AccessControl;
using ScaAppClient.ServiceClients.PolicyManagement.DTO;
using ScaAppClient.ServiceClients.RiskReport.DTO;
using ScaResolver.ScanExecutor.Sast;

namespace ScaResolver.ScanExecutor;

/// <summary>
/// Keeps no per-scan state of its own; each scan's data travels through parameters and locals,
/// apart from the container flag written on the caller's ScanArguments.
/// </summary>
public sealed class CloudScanExecutor
{
    private readonly IExtendedLogger _logger;

    private readonly ISastService _sastService;

    private readonly IScaAppClient _scaAppClient;

    private readonly ISourceResolver _sourceResolver;

    private readonly ICustomConverter _customConverter;

    private readonly IImageSourceCodeResolver _imageSourceCodeResolver;
    
    private readonly IFilesExtractor _filesExtractor;

    public CloudScanExecutor(ICustomConverter customConverter, ISourceResolver sourceResolver, IScaAppClient scaAppClient,
        ISastService sastService, IExtendedLogger logger, IImageSourceCodeResolver imageSourceCodeResolver, IFilesExtractor filesExtractor)
    {
        _customConverter = customConverter;
        _sourceResolver = sourceResolver;
        _scaAppClient = scaAppClient;
        _sastService = sastService;
        _logger = logger;
        _imageSourceCodeResolver = imageSourceCodeResolver;
        _filesExtractor = filesExtractor;
    }

    /// <summary>
    /// Ensure throws before any work if projectName or scaAppUrl is blank or scanArguments is null.
    /// The result is either a bare Done status from the local-only path or the service result,
    /// which gains report fields only when its status is Done.
    /// </summary>
    public async Task<ScaAppResult> ScanProjectAsync(string projectName, string scanPath,
        ScanArguments scanArguments, AccessControlCredentials accessControlCredentials,
        string scaAppUrl, string saveEvidencePath, bool disableCloudAnalysis, bool noUploadManifest,
        SastScanArguments sastScanArguments, string version, IPrivateDependencyInfo privateDependencyInfo, 
        IEnumerable<string> scanTags, bool breakOnManifestFailure, string saveContainersPath)
    {
        Ensure.NotNullOrWhitespace(nameof(projectName), projectName);
        Ensure.NotNull(nameof(scanArguments), scanArguments);
        Ensure.NotNullOrWhitespace(nameof(scaAppUrl), scaAppUrl);
        // With null credentials, or with cloud analysis disabled, no authentication call is made.
        if (accessControlCredentials != null && !disableCloudAnalysis)
        {
            await _scaAppClient.AuthenticateAsync(accessControlCredentials);
        }
        
        // The caller's setting is captured, then cleared on the shared object, so the source
        // resolver, which receives this same scanArguments, sees it as false. Only the captured
        // value decides whether GetContainerResolutionResult calls the image resolver. The flag is
        // not restored afterwards.
        var originalContainersFlag = scanArguments.EnableContainerScan;
        scanArguments.EnableContainerScan = false;
        if (disableCloudAnalysis)
        {
            // The local-only path passes empty file lists, so the image resolver receives
            // only the configured images and project folder.
            var imageResolverResultTask = GetContainerResolutionResult(scanPath, scanArguments, originalContainersFlag, [], [], [], []);
            var scanResultLocalTask = _sourceResolver.ScanProjectAsync(scanPath, scanArguments.InternalExecutionId, scanArguments);
            
            // Both tasks finish before their Result is read, so those reads do not block; if
            // either task faults, WhenAll rethrows and nothing is saved.
            await Task.WhenAll(scanResultLocalTask, imageResolverResultTask);
            SaveEvidenceResults(scanResultLocalTask.Result.SourceResolverResult, saveEvidencePath);
            SaveContainerResults(imageResolverResultTask.Result, saveContainersPath);
            
            // The local-only result carries just the status: no scan id, report id or report data.
            return new ScaAppResult{ScanStatusCode = ScanStatusCode.Done};
        }

        // The project id is needed by the SAST scan, by the analysis call and by the report link.
        var projectId = await _scaAppClient.GetOrCreateProjectAsync(projectName);
        
        // These lookups run synchronously before any scan task starts. The compose and Helm
        // lookups honour the exclude patterns, while the two dockerfile lookups take only the
        // path.
        var dockerfilesPaths = _filesExtractor.ExtractDockerfilesPaths(scanPath);
        var dockerfilesEnvPaths = _filesExtractor.ExtractDockerfilesEnvPaths(scanPath);
        var dockerComposeFilesPaths = _filesExtractor.ExtractDockerComposeFilesPaths(scanPath, scanArguments.ExcludePatterns.Patterns);
        var helmFilesPaths = _filesExtractor.ExtractHelmTemplateFilePaths(scanPath, scanArguments.ExcludePatterns.Patterns);
        
        var containerResultsTask = GetContainerResolutionResult(scanPath, scanArguments, originalContainersFlag, dockerfilesPaths, dockerfilesEnvPaths, dockerComposeFilesPaths, helmFilesPaths);
        var sastScanTask = _sastService.ScanSastScanAsync(sastScanArguments, scanPath, projectId);
        var scanResult = _sourceResolver.ScanProjectAsync(scanPath, scanArguments.InternalExecutionId,
            scanArguments,
            privateDependencyInfo);

        // Evidence and container output are written before validation, so they are still saved
        // when ValidateSourceResolverResult throws.
        await Task.WhenAll(sastScanTask, scanResult, containerResultsTask);
        SaveEvidenceResults(scanResult.Result.SourceResolverResult, saveEvidencePath);
        SaveContainerResults(containerResultsTask.Result, saveContainersPath);
        ValidateSourceResolverResult(scanResult.Result.SourceResolverResult, breakOnManifestFailure);

        // Starts empty, so with noUploadManifest the analysis call receives no files.
        IReadOnlyCollection<FileStream> manifestFiles = new List<FileStream>().AsReadOnly();
        if (!noUploadManifest)
        {
            manifestFiles = GetManifestFiles(scanResult.Result.SourceResolverResult, scanPath);
        }

        var scaAppResult = await _scaAppClient.AnalyzeRiskAsync(
            scanResult.Result.SourceResolverResult,
            sastScanTask.Result,
            containerResultsTask.Result,
            projectId,
            version,
            manifestFiles,
            scanTags);
        var scanId = scaAppResult.ScanId;

        // Any status other than Done returns the raw result, and RiskReportId is used only after
        // this check.
        if (scaAppResult.ScanStatusCode != ScanStatusCode.Done)
        {
            return scaAppResult;
        }

        // The summary and warnings requests run one after another, each keyed by the report id.
        scaAppResult.RiskReportSummary =
            await _scaAppClient.GetRiskReportSummaryAsync(scaAppResult.RiskReportId);
        scaAppResult.RiskReportWarnings =
            await _scaAppClient.GetRiskReportWarningsAsync(scaAppResult.RiskReportId);
        scaAppResult.RiskReportUrl =
            BuildRiskReportLink(scaAppUrl, projectId.ToString(), scaAppResult.RiskReportId.ToString());
        // Errors from the policy lookup are caught inside GetPolicyEvaluationAsync, so they never
        // fail a finished scan.
        scaAppResult.PolicyEvaluation = await GetPolicyEvaluationAsync(scanId);

        return scaAppResult;
    }

    /// <summary>
    /// Returns an empty ContainerResolution when scanning is off, the resolver's result when it is
    /// valid, and null after logging the error when it is not. Callers pass that null on unchanged
    /// to saving and to analysis. Both shown callers supply all four file lists, so the null
    /// defaults go unused here.
    /// </summary>
    private async Task<ContainerResolution> GetContainerResolutionResult(string scanPath, IScanArguments scanArguments, bool isContainerScanningEnabled, 
        IEnumerable<string> dockerfiles = null, IEnumerable<string> settingsFiles = null,  IEnumerable<string> dockerComposeFiles = null, IEnumerable<string> helmFiles = null)
    {
        if (!isContainerScanningEnabled)
        {
            return new ContainerResolution();
        }
        var imageResolverResult = await _imageSourceCodeResolver.ExtractImagesAndResolvePackages(
            new SourceCodeScanModel
            {
                ScanId = scanArguments.ScanId, 
                TenantId = scanArguments.TenantId, 
                InputFilesToScan = new InputFilesToScan
                {
                    AnalyzedDockerfiles = dockerfiles,
                    AnalyzedSettingsFiles = settingsFiles,
                    AnalyzeDockerComposeFiles = dockerComposeFiles,
                    AnalyzeHelmFiles = helmFiles
                },
                ProjectFolderPath = scanPath, 
                Images = scanArguments.ContainersImages
            });
        if(imageResolverResult.IsValid)
        {
            return imageResolverResult.Result;
        }
        _logger.Error(imageResolverResult.Error, imageResolverResult.Exception);
        return null;        
    }

    /// <summary>
    /// Unlike ScanProjectAsync, this authenticates whenever credentials are given. Inputs load in a
    /// fixed order: project id, resolver JSON, SAST result, then containers JSON. A malformed file
    /// therefore throws before validation or any analysis call.
    /// </summary>
    public async Task<ScaAppResult> UploadScanFromFileAsync(string projectName, string scaAppUrl,
        string manifestsPath, string resolverResultPath, SastScanArguments sastScanArguments,
        AccessControlCredentials accessControlCredentials, string version,
        IEnumerable<string> scanTags, bool breakOnManifestFailure, string containersResultPath)
    {
        Ensure.NotNullOrWhitespace(nameof(projectName), projectName);
        Ensure.NotNullOrWhitespace(nameof(scaAppUrl), scaAppUrl);
        if (accessControlCredentials != null)
        {
            await _scaAppClient.AuthenticateAsync(accessControlCredentials);
        }

        var projectId = await _scaAppClient.GetOrCreateProjectAsync(projectName);
        var dependencyResolutionResult = await GetPreviousSourceResolverResult(resolverResultPath);
        var sastResult = await GetSastResults(projectId, sastScanArguments);
        
        var previousContainersResult = await GetPreviousContainersResult(containersResultPath);
        
        // Validation runs only after every input has loaded.
        ValidateSourceResolverResult(dependencyResolutionResult, breakOnManifestFailure);
        
        IReadOnlyCollection<FileStream> manifestFiles = new List<FileStream>().AsReadOnly();
        if (!string.IsNullOrEmpty(manifestsPath))
        {
            // manifestsPath serves as the base folder for the relative PackageManagerFile paths
            // recorded in the saved result.
            manifestFiles = GetManifestFiles(dependencyResolutionResult, manifestsPath);
        }

        var scaAppResult = await _scaAppClient.AnalyzeRiskAsync(
            dependencyResolutionResult,
            sastResult,
            previousContainersResult,
            projectId,
            version,
            manifestFiles,
            scanTags);
        var scanId = scaAppResult.ScanId;

        if (scaAppResult.ScanStatusCode != ScanStatusCode.Done)
        {
            return scaAppResult;
        }

        scaAppResult.RiskReportSummary =
            await _scaAppClient.GetRiskReportSummaryAsync(scaAppResult.RiskReportId);
        scaAppResult.RiskReportWarnings =
            await _scaAppClient.GetRiskReportWarningsAsync(scaAppResult.RiskReportId);
        scaAppResult.RiskReportUrl =
            BuildRiskReportLink(scaAppUrl, projectId.ToString(), scaAppResult.RiskReportId.ToString());
        scaAppResult.PolicyEvaluation = await GetPolicyEvaluationAsync(scanId);

        return scaAppResult;
    }

    /// <summary>
    /// With no saved SAST path, the SAST service runs with an empty scan path. Otherwise the saved
    /// text is read, and the exploitable-path toggle is then set to true on the project.
    /// </summary>
    private async Task<string> GetSastResults(Guid scaProjectId, SastScanArguments arguments)
    {
        if (arguments.SastResultPath.IsNullOrEmpty())
        {
            return await _sastService.ScanSastScanAsync(arguments, string.Empty, scaProjectId);
        }
        var results = await GetPreviousSastResults(arguments.SastResultPath);
        await _sastService.ToggleExploitablePath(scaProjectId, true);
        return results;
    }

    /// <summary>
    /// A null result from the deserializer is reported as a ParsingError that names the file.
    /// </summary>
    private async Task<SourceResolverResult> GetPreviousSourceResolverResult(string resolverResultPath)
    {
        var sourceResolverResult = await _customConverter.DeserializeFromJsonFile<SourceResolverResult>(resolverResultPath);
        if (sourceResolverResult == null)
        {
            throw new ScanExecutionException($"The resolver result provided is not in the correct format. Path to the provided file {resolverResultPath}", ErrorCodes.ParsingError);
        }
        return sourceResolverResult;
    }

    private static async Task<string> GetPreviousSastResults(string sastResultPath)
    {
        var sastResultsText = await File.ReadAllTextAsync(sastResultPath);
        if (sastResultsText == null)
        {
            throw new ScanExecutionException($"The Sast results provided is not in the correct format. Path to the provided file {sastResultPath}", ErrorCodes.ParsingError);
        }
        return sastResultsText;
    }

    /// <summary>
    /// A blank path means no container data and yields null; a path whose content does not
    /// deserialize throws a ParsingError.
    /// </summary>
    private async Task<ContainerResolution> GetPreviousContainersResult(string containersResultPath)
    {
        if (containersResultPath.IsNullOrWhitespace())
        {
            return null;
        }

        var containerResolution = await _customConverter.DeserializeFromJsonFile<ContainerResolution>(containersResultPath);
        if (containerResolution == null)
        {
            throw new ScanExecutionException($"The containers resolution result provided is not in the correct format. Path to the provided file is: {containersResultPath}",
                ErrorCodes.ParsingError);
        }
        return containerResolution;
    }

    /// <summary>
    /// Trailing slashes are trimmed so the fragment never follows a double slash: base "X/",
    /// project "P", report "R" gives "X/#/projects/P/reports/R/packages/all".
    /// </summary>
    private static string BuildRiskReportLink(string scaAppUrl, string projectId, string riskReportId)
    {
        return $"{scaAppUrl.TrimEnd('/')}/#/projects/{projectId}/reports/{riskReportId}/packages/all";
    }
    
    /// <summary>
    /// Entries whose PackageManagerFile does not exist under scanPath are skipped. ToList opens
    /// every remaining file read-only at once, and the streams are returned open for the upload. A
    /// rooted PackageManagerFile overrides scanPath, as Path.Combine does.
    /// </summary>
    private IReadOnlyCollection<FileStream> GetManifestFiles(SourceResolverResult sourceResolverResult, string scanPath)
    {
        return sourceResolverResult.DependencyResolutionResults
            .Where(resolutionResult =>
                File.Exists(Path.Combine(scanPath, resolutionResult.PackageManagerFile)))
            .Select(resolutionResult =>
            {
                var fullPathToPackageFile = Path.Combine(scanPath, resolutionResult.PackageManagerFile);
                _logger.Debug($"Manifest file relative path: {resolutionResult.PackageManagerFile}, scan path: {scanPath}, full path: {fullPathToPackageFile}");
                return new FileStream(fullPathToPackageFile, FileMode.Open,
                    FileAccess.Read);
            }).ToList();
    }

    /// <summary>
    /// A blank path makes this a no-op. The parent folder is created when the path names one; for a
    /// bare file name, GetDirectoryName gives an empty string and the file goes to the working
    /// directory. Serialization is waited on synchronously. Only UnauthorizedAccessException is
    /// rewrapped, and other I/O errors propagate unchanged.
    /// </summary>
    private void SaveEvidenceResults(SourceResolverResult sourceResolverResult, string saveEvidencePath)
    {
        if (saveEvidencePath.IsNullOrWhitespace())
        {
            return;
        }

        try
        {
            var directoryPath = Path.GetDirectoryName(saveEvidencePath);
            if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            _customConverter.SerializeToJsonFile(sourceResolverResult, saveEvidencePath).Await();
        }
        catch (UnauthorizedAccessException e)
        {
            throw new ScanExecutionException($"Cannot save evidence report, not enough permissions for the path: {saveEvidencePath}",
                ErrorCodes.InsufficientPermissions, e);
        }
    }
    
    /// <summary>
    /// Follows SaveEvidenceResults step for step. containerResolution is null when image resolution
    /// failed, and that value is serialized as given.
    /// </summary>
    private void SaveContainerResults(ContainerResolution containerResolution, string saveContainersPath)
    {
        if (saveContainersPath.IsNullOrWhitespace())
        {
            return;
        }
        try
        {
            var directoryPath = Path.GetDirectoryName(saveContainersPath);
            if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            _customConverter.SerializeToJsonFile(containerResolution, saveContainersPath).Await();
        }
        catch (UnauthorizedAccessException e)
        {
            throw new ScanExecutionException($"Cannot save containers report, not enough permissions for the path: {saveContainersPath}",
                ErrorCodes.InsufficientPermissions, e);
        }
    }

    /// <summary>
    /// The non-short-circuit &amp; means the validator always runs and can log through _logger,
    /// even when breakOnManifestFailure is false. It throws only when the result is incomplete and
    /// the flag is true.
    /// </summary>
    private void ValidateSourceResolverResult(SourceResolverResult sourceResolverResult, bool breakOnManifestFailure)
    {
        if (SourceResolverResultValidator.SourceResolverResultIsIncomplete(sourceResolverResult, _logger) & breakOnManifestFailure)
        {                
            throw new ScanExecutionException("Failed to resolve dependencies for some package manager.",
                ErrorCodes.PackageManagerError);
        }
    }
    
    /// <summary>
    /// Any exception is logged as a warning, and an empty list takes the place of the evaluation.
    /// </summary>
    private async Task<IReadOnlyCollection<PolicyDto>> GetPolicyEvaluationAsync(Guid scanId)
    {
        try
        {
            return await _scaAppClient.GetPolicyEvaluationAsync(scanId);
        }
        catch (Exception ex)
        {
            _logger.Warning("There was a problem getting the policy evaluation.", ex);
            return new List<PolicyDto>();
        }
    }
}
