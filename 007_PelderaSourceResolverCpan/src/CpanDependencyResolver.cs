/*
 * Resolves the dependencies of one CPAN manifest, timing the work and ending every path past the
 * argument checks by asking the shared resolution service for its result. Both public entry points
 * lead to TryResolve and differ only in which end method builds that result, the old tree or the
 * new one. The service is reset and labelled first. A status is then chosen: skipped for options
 * meant for another resolver, unavailable when carton is missing, skipped for a snapshot with a
 * sibling cpanfile, and otherwise the outcome of the CPAN service.
 */
namespace Peldera.SourceResolver.Cpan;

using System.IO.Abstractions;
using Infrastructure;
using Infrastructure.MetricsCollectors;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using PackageManagersDomain;
using PackageManagersDomain.DependencyResolution;
using PackageManagersDomain.Models;
using PackageManagersDomain.Models.DependenciesScan;
using PackageManagersDomain.NewTreeBuilder;
using Services;

public sealed class CpanDependencyResolver : IDependencyResolver
{
    private ICpanService _cpanService;
    private IDependencyResolutionService _dependencyResolutionService;
    private IExtendedLogger _logger;
    private IExecutionTimeCollector _executionTimeCollector;
    private IFileSystem _fileSystem;
    /// <summary>
    /// Started once in the constructor and awaited on each resolution, so the carton version check
    /// runs once per resolver instance and later awaits reuse its finished answer.
    /// </summary>
    private readonly Task<bool> _isInstalled;

    public CpanDependencyResolver(ICpanService cpanService,
        IDependencyResolutionService dependencyResolutionService,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IFileSystem fileSystem)
    {
        _cpanService = cpanService;
        _dependencyResolutionService = dependencyResolutionService;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _fileSystem = fileSystem;

        _isInstalled = _cpanService.IsInstalled();
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory,
        string relativeFilePath,
        ResolveOptions resolveOptions)
    {
        return Resolve(baseDirectory, relativeFilePath, resolveOptions,
            service => service.EndDependencyResolutionOldTree());
    }

    /// <summary>
    /// Same flow as ResolveDependencies but builds the new-tree result; note the options come first
    /// in this parameter list.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(ResolveOptions resolveOptions,
        string baseDirectory,
        string relativeFilePath)
    {
        return Resolve(baseDirectory, relativeFilePath, resolveOptions,
            service => service.EndDependencyResolution());
    }

    private Task<IEnumerable<DependencyResolutionResult>> Resolve(string baseDirectory,
        string relativeFilePath,
        ResolveOptions resolveOptions,
        Func<IDependencyResolutionService, DependencyResolutionResult> endResolution)
    {
        // The timed work is the whole TryResolve call, including the skip paths, labelled with the
        // file path and the Cpan module type.
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
            () => TryResolve(baseDirectory, relativeFilePath, resolveOptions, endResolution),
            "DependencyResolver",
            relativeFilePath,
            ResolvingModuleType.Cpan.ToString(),
            false);
    }

    private async Task<IEnumerable<DependencyResolutionResult>> TryResolve(string baseDirectory,
        string relativeFilePath,
        ResolveOptions resolveOptions,
        Func<IDependencyResolutionService, DependencyResolutionResult> endResolution)
    {
        Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
        Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);

        // Reset must come first because the service is shared across calls; the file and module
        // type set next label whatever result follows, skips included.
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Cpan);

        // Both values must match, and CpanResolveOptions supplies exactly this type and name, so
        // options built for another package manager end here as ShouldNotBeResolved.
        if (resolveOptions.DependencyType != DependencyType.CPAN || resolveOptions.DependencyResolver != nameof(CpanDependencyResolver))
        {
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.ShouldNotBeResolved);
            return endResolution.Invoke(_dependencyResolutionService).ToArray();
        }

        if (!await _isInstalled)
        {
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.CpanNotAvailable);
            _dependencyResolutionService.SetMessage("Carton is not available.");
            return endResolution.Invoke(_dependencyResolutionService).ToArray();
        }
        string fullFilePath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
        string workingDirectory = _fileSystem.Path.GetDirectoryName(fullFilePath);
        // Exact, case-sensitive match on the file name alone: app/cpanfile.snapshot gives true,
        // app/cpanfile gives false.
        bool isSnapshot = _fileSystem.Path.GetFileName(relativeFilePath) == "cpanfile.snapshot";
        string manifestPath = _fileSystem.Path.Combine(workingDirectory, "cpanfile");
        // A snapshot is skipped only when a cpanfile sits in the same directory, for example
        // app/cpanfile.snapshot next to app/cpanfile; a lone snapshot is still resolved.
        bool hasManifest = isSnapshot && _fileSystem.File.Exists(manifestPath);

        // FullResults is set before resolving; the catch below or the service itself overwrite it on
        // failure.
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);

        if (hasManifest)
        {
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.ShouldNotBeResolved);
            _logger.Debug("Skipped file " + relativeFilePath);
            return endResolution.Invoke(_dependencyResolutionService).ToArray();
        }

        try
        {
            // Any exception is absorbed here so the caller still gets a result, marked
            // FailedToResolve, instead of a faulted task.
            await _cpanService.ResolveDependencies(_dependencyResolutionService, fullFilePath);
        }
        catch (Exception e)
        {
            // Overrides any status the CPAN service set before throwing; the exception is logged
            // at Info level together with the file path.
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
            _dependencyResolutionService.SetMessage("Failed to resolve");
            _logger.Info("Failed to resolve " + relativeFilePath, e);
        }

        return endResolution.Invoke(_dependencyResolutionService).ToArray();
    }
}
