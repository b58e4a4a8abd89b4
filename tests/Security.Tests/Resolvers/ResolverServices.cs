using Autofac;
using Peldera.FeatureFlags;
using Peldera.Logging.Autofac.Extensions;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.StoreManifestFiles;

namespace Security.Tests.Resolvers;

/// <summary>
/// The infrastructure services (005) a resolver's analyzers take, with the scan arguments set and
/// feature flags read from the given values instead of the environment.
/// </summary>
public sealed class ResolverServices : IDisposable
{
    private readonly IContainer _container;

    public ResolverServices(params string[] enabledFlags)
    {
        var builder = new ContainerBuilder();
        builder.RegisterExtendedLoggerModule();
        builder.RegisterModule<InfrastructureRegistrar>();
        builder.RegisterInstance(new Flags(enabledFlags)).As<IContextFeatureFlagsEvaluator>();
        _container = builder.Build();
    }

    /// <summary>
    /// Sets the scan arguments and feature flags. They are held per async flow, so the test method
    /// itself calls this before using the services.
    /// </summary>
    public ResolverServices Begin(ScanArguments? scanArguments = null)
    {
        scanArguments ??= new ScanArguments();
        Resolve<IScanArgumentsProvider>().SetScanArguments(scanArguments);
        Resolve<Peldera.SourceResolver.Infrastructure.FeatureFlags.IFeatureFlagsProvider>().SetFeatureFlags(scanArguments);
        return this;
    }

    public T Resolve<T>() where T : notnull => _container.Resolve<T>();

    public void Dispose() => _container.Dispose();

    private sealed class Flags(string[] enabled) : IContextFeatureFlagsEvaluator
    {
        public bool IsFlagEnabled(string flag, string tenantId, string projectId, string userId, string context) => enabled.Contains(flag);
    }

    /// <summary>Records the manifests an analyzer asks to store.</summary>
    public sealed class ManifestStore : IStoreManifestFiles
    {
        public List<string> Stored { get; } = new();

        public Task Store(string workingDirectory, string scanId, IEnumerable<string> manifestFilesRelativePaths,
            ScanFilePattern additionalSupportedFilePatterns = null)
        {
            Stored.AddRange(manifestFilesRelativePaths);
            return Task.CompletedTask;
        }
    }
}
