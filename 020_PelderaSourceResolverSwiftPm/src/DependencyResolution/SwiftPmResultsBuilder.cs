/*
 * Turns SwiftPM outcomes into DependencyResolutionResult values through one shared, stateful
 * dependency resolution service. Each public method resets the service and records the manifest
 * path and SwiftPm module type. It then sets a status, and sometimes a message or parsed
 * dependencies. Finally it ends resolution with the new-tree or old-tree End method picked by
 * ShouldUseNewTreeStructure, which is read once from the scan arguments at construction. Each call
 * assumes nothing else touches the service between its reset and its end.
 */
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.SwiftPm.Parser;
using System.IO.Abstractions;

namespace Peldera.SourceResolver.SwiftPm.DependencyResolution;

public sealed class SwiftPmResultsBuilder : ISwiftPmResultsBuilder
{
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly ISwiftPmReportParser _reportParser;
    private readonly IFileSystem _fileSystem;
    private readonly IScanArguments _scanArguments;

    public SwiftPmResultsBuilder(
        IDependencyResolutionService dependencyResolutionService,
        ISwiftPmReportParser reportParser,
        IScanArgumentsProvider scanArgumentsProvider,
        IFileSystem fileSystem)
    {
        _dependencyResolutionService = dependencyResolutionService;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _reportParser = reportParser;
        _fileSystem = fileSystem;
    }

    /// <summary>
    /// Parses command output into the service; parser exceptions are not caught here and reach the
    /// caller.
    /// </summary>
    public DependencyResolutionResult GetResolutionResults(string manifestFileRelativePath, string commandOutput)
    {
        var results = BuildDependencyResolutionResult(manifestFileRelativePath, commandOutput);
        return results;
    }

    /// <summary>
    /// Reads the file at baseDirectory joined with the given relative path and parses its text as
    /// lock file content; on success the status is FullResults. A read or parse failure sets
    /// PartialResults and rethrows, so no result is ended for that call.
    /// </summary>
    public DependencyResolutionResult GetPackageResolvedResults(string baseDirectory, string manifestFileRelativePath)
    {
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(manifestFileRelativePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.SwiftPm);

        try
        {
            var processOutput = _fileSystem.File.ReadAllText(_fileSystem.Path.Combine(baseDirectory, manifestFileRelativePath));
            _reportParser.ResolveReportLockFile(processOutput, _dependencyResolutionService);
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
        }
        catch (Exception)
        {
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.PartialResults);
            throw;
        }
        return EndDependencyResolution();
    }

    /// <summary>
    /// Records the error message with PartialResults status, the same status a half-parsed report
    /// would carry.
    /// </summary>
    public DependencyResolutionResult GetFailedResult(string manifestFileRelativePath, string errorMessage)
    {
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetMessage(errorMessage);
        _dependencyResolutionService.SetPackageManagerFile(manifestFileRelativePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.SwiftPm);
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.PartialResults);
        return _scanArguments.ShouldUseNewTreeStructure ? _dependencyResolutionService.EndDependencyResolution() : _dependencyResolutionService.EndDependencyResolutionOldTree();
    }

    /// <summary>
    /// Records no message or dependencies, only the ShouldNotBeResolved status.
    /// </summary>
    public DependencyResolutionResult GetShouldNotBeResolvedResult(string manifestFileRelativePath)
    {
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(manifestFileRelativePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.SwiftPm);
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.ShouldNotBeResolved);
        return _scanArguments.ShouldUseNewTreeStructure ? _dependencyResolutionService.EndDependencyResolution() : _dependencyResolutionService.EndDependencyResolutionOldTree();
    }

    /// <summary>
    /// Records the message under the dedicated SwiftPmNotAvailable status, distinct from a generic
    /// failure.
    /// </summary>
    public DependencyResolutionResult GetSwiftPmNotAvailableResult(string manifestFileRelativePath, string errorMessage)
    {
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetMessage(errorMessage);
        _dependencyResolutionService.SetPackageManagerFile(manifestFileRelativePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.SwiftPm);
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.SwiftPmNotAvailable);
        return _scanArguments.ShouldUseNewTreeStructure ? _dependencyResolutionService.EndDependencyResolution() : _dependencyResolutionService.EndDependencyResolutionOldTree();
    }

    /// <summary>
    /// Populates the service and then ends it; the status set during population
    /// (ShouldNotBeResolved or FullResults) is what the result carries.
    /// </summary>
    private DependencyResolutionResult BuildDependencyResolutionResult(string manifestFileRelativePath, string commandOutput)
    {
        PopulateDependencyResolutionService(manifestFileRelativePath, commandOutput);
        return EndDependencyResolution();
    }

    /// <summary>
    /// Single place choosing the new-tree or old-tree End method for the builder's own parse paths.
    /// </summary>
    private DependencyResolutionResult EndDependencyResolution()
    {
        return _scanArguments.ShouldUseNewTreeStructure ? _dependencyResolutionService.EndDependencyResolution() : _dependencyResolutionService.EndDependencyResolutionOldTree();
    }

    private void PopulateDependencyResolutionService(string manifestFileRelativePath, string commandOutput)
    {
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(manifestFileRelativePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.SwiftPm);
        // Starts as PartialResults, so if ResolveReport throws, the service is left with that
        // status.
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.PartialResults);

        // A Package.resolved path is not parsed from command output: `App/Package.resolved` ends
        // as ShouldNotBeResolved, while `App/Package.swift` goes on to ResolveReport.
        if (manifestFileRelativePath.EndsWith(Constants.ResolvedManifestFileName))
        {
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.ShouldNotBeResolved);
            return;
        }

        _reportParser.ResolveReport(commandOutput, _dependencyResolutionService);
        // Reached only when ResolveReport returns without throwing.
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
    }
}
