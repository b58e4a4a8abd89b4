/*
 * Autofac module that binds the infrastructure interfaces to their implementations and fixes each
 * one's lifetime. Stateless helpers such as the file system, REST client and process-environment
 * providers get a new instance on every resolve. The context and configuration providers are
 * single container-wide instances, so whatever they store is shared by every consumer.
 * NetRcService, ResultsDataCollector and CustomConverter are created once per lifetime scope, so
 * all consumers inside one scope share them.
 */
using Autofac;
using System.IO.Abstractions;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.EmbeddedResources;
using Peldera.SourceResolver.Infrastructure.NetRc;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.Json;

namespace Peldera.SourceResolver.Infrastructure;

public sealed class InfrastructureRegistrar : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ClientProxyService>().As<IClientProxyService>().InstancePerDependency();
        builder.RegisterType<System.IO.Abstractions.FileSystem>().As<IFileSystem>().InstancePerDependency();
        builder.RegisterType<RestClient>().As<IRestClient>().InstancePerDependency();
        builder.RegisterType<OperatingSystemProvider>().As<IOperatingSystemProvider>().InstancePerDependency();
        builder.RegisterType<EnvironmentVariableProvider>().As<IEnvironmentVariableProvider>().InstancePerDependency();
        // UserContextProvider here and CancellationTokenProvider below keep their values in
        // AsyncLocal fields. As one shared instance they still give each async flow its own value,
        // whereas a new instance on every resolve would always start empty.
        builder.RegisterType<UserContextProvider>().As<IUserContextProvider>().SingleInstance();
        builder.RegisterType<ScanArgumentsProvider>().As<IScanArgumentsProvider>().SingleInstance();
        builder.RegisterType<ProjectContextProvider>().As<IProjectContextProvider>().SingleInstance();
        builder.RegisterType<EmbeddedResourceProvider>().As<IEmbeddedResourceProvider>().SingleInstance();
        builder.RegisterType<CancellationTokenProvider>().As<ICancellationTokenProvider>().SingleInstance();
        builder.RegisterType<FeatureFlagsProvider>().As<IFeatureFlagsProvider>().SingleInstance();
        builder.RegisterType<NetRcParser>().As<INetRcParser>().SingleInstance();
        builder.RegisterType<NetRcService>().As<INetRcService>().InstancePerLifetimeScope();
        builder.RegisterType<ExecutionTimeCollector>().As<IExecutionTimeCollector>().InstancePerDependency();
        builder.RegisterType<ResultsDataCollector>().As<IResultsDataCollector>().InstancePerLifetimeScope();
        builder.RegisterType<CustomConverter>().As<ICustomConverter>().InstancePerLifetimeScope();
    }
}
