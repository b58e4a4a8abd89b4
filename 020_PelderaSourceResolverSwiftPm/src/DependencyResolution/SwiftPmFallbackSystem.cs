/*
 * Builds a SwiftPM dependency result from the Package.resolved file next to a manifest, without
 * running swift. The manifest's directory under the project root is searched for the lock file.
 * Its text is fed to the report parser through the shared dependency resolution service, and the
 * End method chosen by ShouldUseNewTreeStructure produces the result. Any exception raised along
 * the way is logged as a warning and turned into a PartialResults result carrying the exception
 * message.
 */
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.SwiftPm.Parser;
using System.IO.Abstractions;

namespace Peldera.SourceResolver.SwiftPm.DependencyResolution;

public sealed class SwiftPmFallbackSystem : ISwiftPmFallbackSystem
{
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly ISwiftPmReportParser _reportParser;
    private readonly IProjectContext _projectContext;
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;
    private readonly CancellationToken _cancellationToken;

    public SwiftPmFallbackSystem(
        IDependencyResolutionService dependencyResolutionService,
        IProjectContextProvider projectContextProvider,
        ISwiftPmReportParser reportParser,
        IExtendedLogger logger,
        IFileSystem fileSystem,
        ICancellationTokenProvider cancellationTokenProvider)
    {
        _projectContext = projectContextProvider.GetProjectContext();
        _dependencyResolutionService = dependencyResolutionService;
        _reportParser = reportParser;
        _fileSystem = fileSystem;
        _logger = logger;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    public async Task<DependencyResolutionResult> GetResolutionResults(string relativeFilePath)
    {
        var results = await BuildDependencyResolutionResult(relativeFilePath);
        return results;
    }

    /// <summary>
    /// The service is reset, filled and then ended, in that order; a missing or empty lock file
    /// throws inside the try and lands in the catch.
    /// </summary>
    private async Task<DependencyResolutionResult> BuildDependencyResolutionResult(string relativeFilePath)
    {
        try
        {
            var swiftPmPath = _fileSystem.Path.Combine(_projectContext.ProjectPath, _fileSystem.Path.GetDirectoryName(relativeFilePath) ?? "");
            var lockFilePath = _fileSystem.Path.Combine(swiftPmPath, "Package.resolved");

            // A missing file throws a PrerequisiteException, which the catch below converts into a
            // failed result.
            CheckLockFile(lockFilePath);

            var dataFileContent = await _fileSystem.ReadFileAsync(lockFilePath, _logger, _cancellationToken);

            PopulateDependencyResolutionService(relativeFilePath, dataFileContent);

            // A successful parse leaves status FullResults; a parser failure leaves PartialResults
            // with its message, and both are ended here.
            return _projectContext.ScanArguments.ShouldUseNewTreeStructure ? _dependencyResolutionService.EndDependencyResolution() : _dependencyResolutionService.EndDependencyResolutionOldTree();
        }
        catch (Exception e)
        {
            _logger.Warning(e.Message, e);
            // GetFailedResult starts again from ResetDependencyResolution before recording the
            // message and the PartialResults status.
            return GetFailedResult(relativeFilePath, e.Message);
        }
    }

    private void PopulateDependencyResolutionService(string relativeFilePath, string lockFileContent)
    {
        // Status starts as PartialResults so any exit short of a completed parse reports partial
        // data.
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.SwiftPm);
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.PartialResults);

        // Empty text throws out of this method to the caller's catch, giving a failed result
        // rather than an empty parse.
        if (lockFileContent.IsNullOrEmpty())
        {
            throw new InstallDependenciesFailureException("Package.resolve is empty", ResolvingModuleType.SwiftPm);
        }

        // Parser errors are absorbed here: the service is not reset, the message is recorded and
        // the status stays PartialResults, so the caller still ends the result.
        try
        {
            _reportParser.ResolveReportLockFile(lockFileContent, _dependencyResolutionService);
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
        }
        catch (Exception e)
        {
            _logger.Warning(e.Message, e);
            _dependencyResolutionService.SetMessage(e.Message);
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.PartialResults);
        }
    }

    private DependencyResolutionResult GetFailedResult(string manifestFileRelativePath, string errorMessage)
    {
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetMessage(errorMessage);
        _dependencyResolutionService.SetPackageManagerFile(manifestFileRelativePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.SwiftPm);
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.PartialResults);
        return _projectContext.ScanArguments.ShouldUseNewTreeStructure ? _dependencyResolutionService.EndDependencyResolution() : _dependencyResolutionService.EndDependencyResolutionOldTree();
    }

    /// <summary>
    /// Only existence is checked; an existing but empty file is handled after reading.
    /// </summary>
    private void CheckLockFile(string lockFilePath)
    {
        if (!_fileSystem.File.Exists(lockFilePath))
        {
            throw new PrerequisiteException("The necessary lock file does not exist", ResolvingModuleType.SwiftPm, DependencyResolverStatus.FileNotFound);
        }
    }
}
