/*
 * Runs Bower dependency resolution for a single bower.json manifest and returns the results held
 * by a shared resolution service. Both public entry points time the same private Resolve call.
 * Resolve resets the service, checks whether Bower is installed, and rejects options that are not
 * Bower options. It then asks the Bower handler to populate dependencies from the manifest's
 * directory and its .bowerrc path. Any exception clears the partial state and records a failure
 * status and message. The result is returned in the old or new tree shape, chosen by the scan
 * arguments. Because the service holds all per-manifest state, every step must work on the same
 * instance in this order.
 */
using System.IO.Abstractions;
using Peldera.Infra;
using Peldera.SourceResolver.Bower.CommandExecution;
using Peldera.SourceResolver.Bower.DependencyResolution;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.Bower;

public sealed class BowerDependencyResolver : IDependencyResolver
{
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IBowerDependencyHandler _bowerDependencyHandler;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IBowerCommandExecutor _bowerCommandExecutor;
    private readonly IScanArguments _scanArguments;
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;

    public BowerDependencyResolver(
        IDependencyResolutionService dependencyResolutionService,
        IBowerDependencyHandler bowerDependencyHandler,
        IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider,
        IBowerCommandExecutor bowerCommandExecutor,
        IExtendedLogger logger,
        IFileSystem fileSystem)
    {
        _dependencyResolutionService = dependencyResolutionService;
        // Scan arguments are read once here and reused for every manifest this instance resolves.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _bowerDependencyHandler = bowerDependencyHandler;
        _executionTimeCollector = executionTimeCollector;
        _bowerCommandExecutor = bowerCommandExecutor;
        _logger = logger;
        _fileSystem = fileSystem;
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory,
        string relativeFilePath, ResolveOptions resolveOptions)
    {
        // Both entry points run the identical Resolve path and differ only in parameter order. The
        // tree shape is chosen later by the scan arguments, not by which method was called.
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
            () => Resolve(resolveOptions, baseDirectory, relativeFilePath),
            "DependencyResolver",
            relativeFilePath,
            ResolvingModuleType.Bower.ToString());
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(ResolveOptions resolveOptions,
        string baseDirectory,
        string relativeFilePath)
    {
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
            () => Resolve(resolveOptions, baseDirectory, relativeFilePath),
            "DependencyResolver",
            relativeFilePath,
            ResolvingModuleType.Bower.ToString());
    }

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(ResolveOptions resolveOptions,
        string baseDirectory, string relativeFilePath)
    {
        // The combined path is used only to derive the manifest's directory for the handler.
        var fullFilePath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);

        // The reset must run before CheckPreRequisites. If it ran after, it would overwrite the
        // FullResults or BowerNotAvailable status that the check sets.
        InitializeDependencyResolutionService(relativeFilePath);
        await CheckPreRequisites(relativeFilePath);

        // Options of another type, or a non-Bower dependency type, are reported as
        // FailedToResolve without running the tool.
        if (resolveOptions is not BowerResolveOptions options ||
            resolveOptions.DependencyType != DependencyType.BOWER)
        {
            _logger.PackageManagerShouldNotResolve(ResolvingModuleType.Bower.ToString(), relativeFilePath);
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
            return EndDependencyResolution();
        }

        // This status can only have come from CheckPreRequisites. Returning here keeps it, so the
        // result reports a missing tool rather than a generic failure.
        if (_dependencyResolutionService.GetDependencyResolverStatus() == DependencyResolverStatus.BowerNotAvailable)
        {
            return EndDependencyResolution();
        }

        try
        {
            var directoryName = _fileSystem.Path.GetDirectoryName(fullFilePath)!;
            // The handler gets the directory, not the file, plus the .bowerrc path from the
            // options. That path is an empty string when the analyzer found no config file.
            await _bowerDependencyHandler.PopulateDependencies(_dependencyResolutionService, directoryName,
                options.ConfigFilePath);
        }
        catch (PackageManagerException e)
        {
            _logger.PackageManagerFailed(
                ResolvingModuleType.Bower.ToString(),
                nameof(BowerDependencyResolver),
                nameof(Resolve),
                e.Message,
                e);
            // Re-initializing discards whatever the handler had already added, so a failed run
            // returns no partial dependency list.
            InitializeDependencyResolutionService(relativeFilePath);
            // The exception carries its own status, so the handler decides which failure kind is
            // reported.
            _dependencyResolutionService.SetDependencyResolverStatus(e.Status);
            _dependencyResolutionService.SetMessage("Bower package manager failed - " + e.Message);
        }
        catch (Exception e)
        {
            _logger.PackageManagerFailed(
                ResolvingModuleType.Bower.ToString(),
                nameof(BowerDependencyResolver),
                nameof(Resolve),
                e.Message,
                e);
            // Any other exception is reported as the generic FailedToResolve after the same reset.
            InitializeDependencyResolutionService(relativeFilePath);
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
            _dependencyResolutionService.SetMessage("Bower package manager dependency resolver failed - " + e.Message);
        }

        return EndDependencyResolution();
    }

    private IEnumerable<DependencyResolutionResult> EndDependencyResolution()
    {
        // A false flag selects the legacy output shape; any other value falls through to the new
        // tree.
        if (_scanArguments.ShouldUseNewTreeStructure == false)
        {
            // ToArray materialises the results now, while the shared service still holds this
            // manifest's state.
            return _dependencyResolutionService.EndDependencyResolutionOldTree().ToArray();
        }

        return _dependencyResolutionService.EndDependencyResolution().ToArray();
    }

    /// <summary>
    /// Starts each resolution from a clean state, defaulting to FailedToResolve so any early
    /// exit reports a failure.
    /// </summary>
    private void InitializeDependencyResolutionService(string relativeFilePath)
    {
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Bower);
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
    }

    /// <summary>
    /// Throws for an empty path; otherwise sets FullResults or BowerNotAvailable depending on whether the
    /// tool is installed.
    /// </summary>
    private async Task CheckPreRequisites(string relativeFilePath)
    {
        Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);

        // FullResults is only provisional. A later options check or a handler failure can still
        // replace it.
        if (await _bowerCommandExecutor.IsInstalled())
        {
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
            return;
        }

        _logger.PackageManagerNotInstalled(ResolvingModuleType.Bower.ToString());
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.BowerNotAvailable);
    }
}
