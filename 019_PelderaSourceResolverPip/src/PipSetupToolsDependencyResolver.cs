/*
 * Resolves one setuptools manifest per call by driving the shared dependency resolution service.
 * Each call resets the service, records the file, sets the module type to Pip and sets the status
 * to FullResults. If the options flag the file as not to be resolved, the call ends with
 * PartialResults and no dependencies. Otherwise it creates a pip command executor for the options'
 * Python versions and passes it, with the full file path, to the "SetupToolsResolution" resolution
 * service, which fills the shared service. The results are then ended in new-tree or old-tree form
 * according to the scan arguments. Both public entry points time the same work.
 */
using System.IO.Abstractions;
using Autofac.Features.Indexed;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Pip.CommandExecution;
using Peldera.SourceResolver.Pip.DependencyResolution;

namespace Peldera.SourceResolver.Pip;

internal sealed class PipSetupToolsDependencyResolver : IDependencyResolver
{
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IPipCommandExecutorFactory _pipCommandExecutorFactory;
    private readonly IPipResolutionService _pipResolutionService;
    private readonly IScanArguments _scanArguments;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IFileSystem _fileSystem;

    public PipSetupToolsDependencyResolver(
        IIndex<string, IPipResolutionService> pipResolutionServices,
        IDependencyResolutionService dependencyResolutionService,
        IPipCommandExecutorFactory pipCommandExecutorFactory,
        IScanArgumentsProvider scanArguments,
        IExecutionTimeCollector executionTimeCollector,
        IFileSystem fileSystem)
    {
        // The keyed resolution service is chosen once, at construction, by the
        // "SetupToolsResolution" key.
        _pipResolutionService = pipResolutionServices["SetupToolsResolution"];
        _dependencyResolutionService = dependencyResolutionService;
        _pipCommandExecutorFactory = pipCommandExecutorFactory;
        _scanArguments = scanArguments.GetScanArguments();
        _executionTimeCollector = executionTimeCollector;
        _fileSystem = fileSystem;
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions)
    {
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
            () => Resolve(resolveOptions, baseDirectory, relativeFilePath),
            "DependencyResolver",
            relativeFilePath,
            ResolvingModuleType.Pip.ToString());
    }

    /// <summary>
    /// Does the same work as ResolveDependencies with reordered parameters; the tree form of the
    /// output comes from ShouldUseNewTreeStructure, not from which entry point is called.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(ResolveOptions resolveOptions,
        string baseDirectory, string relativeFilePath)
    {
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
            () => Resolve(resolveOptions, baseDirectory, relativeFilePath),
            "DependencyResolver",
            relativeFilePath,
            ResolvingModuleType.Pip.ToString());
    }

    /// <summary>
    /// ToArray materializes the ended results before they are returned.
    /// </summary>
    private IEnumerable<DependencyResolutionResult> EndDependencyResolution()
    {
        return _scanArguments.ShouldUseNewTreeStructure
            ? _dependencyResolutionService.EndDependencyResolution().ToArray()
            : _dependencyResolutionService.EndDependencyResolutionOldTree().ToArray();
    }

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(ResolveOptions resolveOptions, string baseDirectory, string relativeFilePath)
    {
        // This must run first: it resets the shared service and marks the run FullResults before
        // any dependency is added.
        SetupDependencyResolutionService(relativeFilePath);
        // Throws InvalidCastException if the options are not PipResolveOptions.
        var pipResolveOptions = (PipResolveOptions)resolveOptions;
        //returns no dependencies
        if (pipResolveOptions.FileShouldNotBeResolved)
        {
            // Replaces the FullResults status set during setup.
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.PartialResults);
            return EndDependencyResolution();
        }

        var priorityOrderOfVersionsToUse = pipResolveOptions.VersionsByPriority;
        // A command executor is created on each call from the file's Python versions in priority
        // order.
        var commandExecutor = await _pipCommandExecutorFactory.Create(priorityOrderOfVersionsToUse);
        var dependencyFilePath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);

        // The path passed here is the combined full path of the manifest, not the relative one.
        await _pipResolutionService.ResolveDependencies(_dependencyResolutionService, commandExecutor, baseDirectory, dependencyFilePath);

        return EndDependencyResolution();
    }

    private void SetupDependencyResolutionService(string relativeFilePath)
    {
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Pip);
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
    }
}
