/*
 * Resolves a legacy NuGet XML package list into direct dependencies, timed per manifest. Both
 * public entry points run Resolve, which drives the shared dependency resolution service in a
 * fixed order. It resets and configures the service, reads the XML package list and turns each
 * package into a direct dependency tagged with its normalized target framework. Entries that share
 * a name and version are merged, added to the service, and resolution ends in the new or old tree
 * shape chosen by the scan arguments. Failures inside the try block are logged and recorded on the
 * service rather than thrown.
 */
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.Nuget.Models;
using Peldera.SourceResolver.Nuget.TargetFramework;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Newtonsoft.Json;
using System.IO.Abstractions;
using System.Xml.Serialization;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.Nuget;

public sealed class NugetLegacyDependencyResolver : IDependencyResolver
{
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly ITargetFrameworkProvider _targetFrameworkProvider;
    private readonly IScanArguments _scanArguments;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IFileSystem _fileSystem;

    public NugetLegacyDependencyResolver(
        IDependencyResolutionService dependencyResolutionService,
        ITargetFrameworkProvider targetFrameworkProvider,
        IScanArgumentsProvider scanArgumentsProvider,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IFileSystem fileSystem)
    {
        _dependencyResolutionService = dependencyResolutionService;
        // Scan arguments are read once here; Resolve later takes ShouldUseNewTreeStructure from
        // them.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _targetFrameworkProvider = targetFrameworkProvider;
        _executionTimeCollector = executionTimeCollector;
        _logger = logger;
        _fileSystem = fileSystem;
    }

    /// <summary>
    /// Wraps Resolve in execution timing keyed by the "DependencyResolver" flow, the manifest path
    /// and the Nuget module type; resolveOptions is not passed on.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions)
    {
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
            () => Resolve(baseDirectory, relativeFilePath),
            "DependencyResolver",
            relativeFilePath,
            ResolvingModuleType.Nuget.ToString()
        );
    }

    /// <summary>
    /// Runs the same timed Resolve as ResolveDependencies with the parameters in a different order;
    /// the tree shape still comes from the scan arguments, not from which entry point is called.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(ResolveOptions resolveOptions, string baseDirectory, string relativeFilePath)
    {
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
            () => Resolve(baseDirectory, relativeFilePath),
            "DependencyResolver",
            relativeFilePath,
            ResolvingModuleType.Nuget.ToString()
        );
    }


    private Task<IEnumerable<DependencyResolutionResult>> Resolve(string baseDirectory, string relativeFilePath)
    {
        // The service carries the state for this manifest, so it is reset and given the file,
        // module type and a failed status before any work; if anything in the try block throws,
        // the status already reads FailedToResolve.
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Nuget);
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
        try
        {
            var fullFilePath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);

            var directPackages = GetDirectDependenciesFromFile(fullFilePath);

            // Each package becomes a direct dependency with a fresh Guid and a one-element
            // framework set built from its targetFramework attribute, e.g. "net472" normalized to
            // Net472; the merge step then folds duplicates.
            var directDependencies = ResolveDependenciesWithMultipleTargetFrameworksV2(directPackages
                .Select(p => new ResolvedDependencyV2(id: Guid.NewGuid(), name: p.Name, version: p.Version, isDirect: true, isDevelopment: p.IsDevelopment, resolvingModuleType: ResolvingModuleType.Nuget, additionalData: null, children: null, targetFrameworks: new HashSet<string> {_targetFrameworkProvider.UniformedLegacyTargetFramework(p.TargetFramework).ToString()})))
                .ToList();

            foreach (var dependency in directDependencies)
                _dependencyResolutionService.AddDependency(dependency);

            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
        }
        catch (Exception exception)
        {
            _logger.Warning("NugetLegacyDependencyResolver failed.", exception, new { RelativeFilePath = relativeFilePath });
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
            _dependencyResolutionService.SetMessage($"NugetLegacyDependencyResolver failed - {exception.Message}");
        }

        // Runs whether or not the try block failed, so the service's results are returned in both
        // cases; the synchronous result is wrapped as a completed task.
        return EndDependencyResolution(_scanArguments.ShouldUseNewTreeStructure).ToTask();
    }

    private IEnumerable<DependencyResolutionResult> EndDependencyResolution(bool useNewTree)
    {
        return (useNewTree ? _dependencyResolutionService.EndDependencyResolution() : _dependencyResolutionService.EndDependencyResolutionOldTree()).ToArray();
    }

    private IEnumerable<NugetLegacyPackage> GetDirectDependenciesFromFile(string fullFilePath)
    {
        // FileMode.Open requires the file to exist; the stream is disposed on return, after
        // deserialization has already read the whole list.
        using var fileStream = _fileSystem.FileStream.New(fullFilePath, FileMode.Open);
        var serializer = new XmlSerializer(typeof(NugetLegacyPackages));
        var packages = (NugetLegacyPackages)serializer.Deserialize(fileStream);

        // An empty or unexpected document gives null or a null Packages list; the exception is
        // caught in Resolve and becomes a FailedToResolve message.
        if (packages?.Packages == null)
            throw new Exception("Unexpected content in nuget legacy manifest file");

        return packages.Packages;
    }

        /// <summary>
        /// Merges dependencies that share name and version into the first one seen: later
        /// duplicates only add their target frameworks to its set, and their own Guid is dropped.
        /// Example: Foo 1.0 for net472 and Foo 1.0 for net48 yield one Foo 1.0 whose set holds both
        /// platforms.
        /// </summary>
        private static IEnumerable<ResolvedDependencyV2> ResolveDependenciesWithMultipleTargetFrameworksV2(
            IEnumerable<ResolvedDependencyV2> resolvedDependencies)
        {
            // Dictionary where the keys are the concatenation of dependency name and dependency version
            Dictionary<string, ResolvedDependencyV2> resolvedDependencyV2Collection = new();
            foreach (var resolvedDependency in resolvedDependencies)
            {
                // Create a key by concatenating the dependency name and dependency version
                var dependencyKey = $"{resolvedDependency.Id.Name}:{resolvedDependency.Id.Version}";

                if (resolvedDependencyV2Collection.TryGetValue(dependencyKey, out var existingDependency))
                {
                    foreach (var targetFramework in resolvedDependency.TargetFrameworks)
                        existingDependency.TargetFrameworks.Add(targetFramework);
                }
                else
                {
                    resolvedDependencyV2Collection[dependencyKey] = resolvedDependency;
                }
            }

            return resolvedDependencyV2Collection.Values.ToList();
        }
}
