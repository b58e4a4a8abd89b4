/*
 * Resolves dependencies for one pip requirements manifest. Both public entry points time the same
 * Resolve call under the "DependencyResolver" component. Resolve first resets and labels the
 * shared resolution service, then builds a pip executor from the options' version priority list.
 * It hands that executor and the full file path to the requirements resolution service. Finally it
 * collects results with the new-tree or old-tree end call, according to the scan arguments.
 */
using System.IO.Abstractions;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac.Features.Indexed;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Pip.CommandExecution;
using Peldera.SourceResolver.Pip.DependencyResolution;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;

namespace Peldera.SourceResolver.Pip;

internal sealed class PipRequirementsDependencyResolver : IDependencyResolver
{
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IPipCommandExecutorFactory _pipCommandExecutorFactory;
    private readonly IPipResolutionService _pipResolutionService;
    private readonly IScanArguments _scanArguments;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IFileSystem _fileSystem;

    public PipRequirementsDependencyResolver(
        IIndex<string, IPipResolutionService> pipResolutionServices,
        IDependencyResolutionService dependencyResolutionService,
        IPipCommandExecutorFactory pipCommandExecutorFactory,
        IScanArgumentsProvider scanArguments,
        IExecutionTimeCollector executionTimeCollector,
        IFileSystem fileSystem)
    {
        // Selects the service registered under this key in PipRegistrarModule; the module
        // registers both resolution services this way.
        _pipResolutionService = pipResolutionServices[nameof(RequirementsResolution)];
        _dependencyResolutionService = dependencyResolutionService;
        _pipCommandExecutorFactory = pipCommandExecutorFactory;
        _scanArguments = scanArguments.GetScanArguments();
        _executionTimeCollector = executionTimeCollector;
        _fileSystem = fileSystem;
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions)
    {
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(() => Resolve(resolveOptions, baseDirectory, relativeFilePath), component: "DependencyResolver", relativeFilePath, ResolvingModuleType.Pip.ToString());
    }

    /// <summary>
    /// Takes its arguments in a different order from ResolveDependencies but runs the identical
    /// Resolve path; the tree shape is decided later by the scan arguments, not by which method is
    /// called.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(ResolveOptions resolveOptions, string baseDirectory, string relativeFilePath)
    {
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(() => Resolve(resolveOptions, baseDirectory, relativeFilePath), component: "DependencyResolver", relativeFilePath, ResolvingModuleType.Pip.ToString());
    }

    private IEnumerable<DependencyResolutionResult> EndDependencyResolution()
    {
        // ShouldUseNewTreeStructure chooses which end call collects the accumulated results.
        var resolvedDependencies = _scanArguments.ShouldUseNewTreeStructure
            ? _dependencyResolutionService.EndDependencyResolution()
            : _dependencyResolutionService.EndDependencyResolutionOldTree();
        // ToArray materialises the results once, so the caller receives a fixed sequence.
        return resolvedDependencies.ToArray();
    }

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(ResolveOptions resolveOptions, string baseDirectory, string relativeFilePath)
    {
        // Must run before any resolution work, because the service is a field shared across calls
        // and may still hold state from a previous manifest.
        SetupDependencyResolutionService(relativeFilePath);

        // The direct cast throws InvalidCastException if non-pip options are passed.
        var pipResolutionOptions = (PipResolveOptions)resolveOptions;

        var versionsByPriority = pipResolutionOptions.VersionsByPriority;

        // The executor is built from the priority list, which by default is V3 then V2.
        var pipCommandExecutor = await _pipCommandExecutorFactory.Create(versionsByPriority);

        var filePath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);

        // Receives the combined absolute path as well as the base directory.
        await _pipResolutionService.ResolveDependencies(_dependencyResolutionService, pipCommandExecutor, baseDirectory, filePath);

        return EndDependencyResolution();
    }

    private void SetupDependencyResolutionService(string relativeFilePath)
    {
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Pip);
        // The status starts as PipNotAvailable before any pip command runs.
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.PipNotAvailable);
    }
}
