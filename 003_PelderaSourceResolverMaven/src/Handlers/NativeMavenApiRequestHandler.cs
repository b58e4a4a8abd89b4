/*
 * MediatR handler that runs native Maven API resolution for one manifest and returns the collected
 * results. Each request resets the shared dependency resolution service and sets the module type.
 * It then lets NativeMavenApiService fill the service and ends resolution in the old or new tree
 * format, depending on scan arguments. A MavenApiException becomes a FailedToResolve status plus a
 * message instead of being rethrown; other exception types are not caught here.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Maven.MavenApi;
using Peldera.SourceResolver.PackageManagersDomain.CrossPMCommunication;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using MediatR;

namespace Peldera.SourceResolver.Maven.Handlers;

public sealed class NativeMavenApiRequestHandler : IRequestHandler<NativeMavenApiRequest, IEnumerable<DependencyResolutionResult>>
{
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly INativeMavenApiService _nativeMavenApiService;
    private readonly IExtendedLogger _logger;
    private readonly IScanArguments _scanArguments;

    public NativeMavenApiRequestHandler(IDependencyResolutionService dependencyResolutionService,
        INativeMavenApiService nativeMavenApiService, IScanArgumentsProvider scanArgumentsProvider, IExtendedLogger logger)
    {
        _dependencyResolutionService = dependencyResolutionService;
        _nativeMavenApiService = nativeMavenApiService;
        _logger = logger;
        // Scan arguments are read once here, so the tree format choice stays fixed for the
        // handler's lifetime.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public async Task<IEnumerable<DependencyResolutionResult>> Handle(NativeMavenApiRequest request,
        CancellationToken cancellationToken)
    {
        // Resetting first clears any state the service holds from an earlier request before this
        // request's module type is set.
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetResolvingModuleType(request.ResolvingModuleType);
        try
        {
            // Private repositories are always ignored on this path (true), so the resolver command
            // carries use-default-repo.
            await _nativeMavenApiService.TryResolvePartialResults(_dependencyResolutionService,
                request.WorkingDirectory,
                request.ManifestFile, true, request.ResolvingModuleType);
        }
        catch (MavenApiException apiException)
        {
            // Status and message are set instead of rethrowing, so the caller still receives
            // whatever EndDependencyResolution produces.
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
            _dependencyResolutionService.SetMessage($"Maven package manager failed - {apiException.Message}");
            _logger.Warning(apiException.Message, apiException);
        }

        return EndDependencyResolution();
    }

    private IEnumerable<DependencyResolutionResult> EndDependencyResolution()
    {
        if (!_scanArguments.ShouldUseNewTreeStructure)
        {
            // Both branches pass null for both arguments and turn the result into an array.
            return _dependencyResolutionService.EndDependencyResolutionOldTree(null, null).ToArray();
        }

        return _dependencyResolutionService.EndDependencyResolution(null, null).ToArray();
    }
}
