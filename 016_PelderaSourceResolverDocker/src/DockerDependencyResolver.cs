/*
 * Resolves container dependencies for a base directory by passing Docker-specific options to the
 * image resolver client, with the whole call timed. ResolveContainers wraps Resolve in the
 * execution time collector, tagged with the "DependencyResolver" flow, the base directory and the
 * Docker module type. Resolve accepts only DockerResolveOptions. It stores them in the shared
 * options provider before calling the client, so anything that reads the provider later in the
 * same async flow sees these options.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Docker.ImageResolver;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.ContainerScan;

namespace Peldera.SourceResolver.Docker;

public sealed class DockerDependencyResolver : IContainerResolver
{
    private readonly IExtendedLogger _logger;
    private readonly IDockerResolveOptionsProvider _dockerResolveOptionsProvider;
    private readonly IImageResolverClient _imageResolverClient;
    private readonly IScanArguments _scanArguments;
    private readonly IExecutionTimeCollector _executionTimeCollector;

    public DockerDependencyResolver(IExtendedLogger logger, IDockerResolveOptionsProvider dockerResolveOptionsProvider, IScanArgumentsProvider scanArgumentsProvider, IImageResolverClient imageResolverClient, IExecutionTimeCollector executionTimeCollector)
    {
        _logger = logger;
        _dockerResolveOptionsProvider = dockerResolveOptionsProvider;
        _imageResolverClient = imageResolverClient;
        // Scan arguments are captured once here and reused for every resolution this instance
        // performs.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _executionTimeCollector = executionTimeCollector;
    }

    public async Task<ContainerResolutionResult> ResolveContainers(string baseDirectory, ResolveOptions resolveOptions)
    {
        return await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
            () => Resolve(baseDirectory, resolveOptions),
            "DependencyResolver",
            baseDirectory,
            ResolvingModuleType.Docker.ToString());
    }

    private async Task<ContainerResolutionResult> Resolve(string baseDirectory, ResolveOptions resolveOptions)
    {
        // A result with both parts null means nothing was resolved; it is returned for non-Docker
        // options instead of throwing.
        var noResolveResult = new ContainerResolutionResult(null, null);
        if (resolveOptions is not DockerResolveOptions dockerResolveOptions)
        {
            _logger.Debug("resolveOptions is not DockerResolveOptions");
            return noResolveResult;
        }

        // This has to happen before the client call: the provider keeps the value in an
        // AsyncLocal, so it flows into the awaited call below.
        _dockerResolveOptionsProvider.SetDockerResolveOptions(dockerResolveOptions);

        // Image-mode options leave ContainerFiles and SettingsFiles null, and file-mode options
        // leave ContainerImages null. The client chooses image mode only when the images
        // collection is non-empty.
        return await _imageResolverClient.Resolve(baseDirectory,
            _scanArguments.ScanId.ToString(),
            _scanArguments.TenantId,
            dockerResolveOptions.ContainerImages,
            dockerResolveOptions.ContainerFiles,
            dockerResolveOptions.SettingsFiles);
    }
}
