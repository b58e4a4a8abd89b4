using Autofac;
using Peldera.Distributed.Cache;
using Peldera.FeatureFlags;
using Peldera.Infra;
using Peldera.SourceResolver.CommandExecution.Decorators;
using Peldera.SourceResolver.CommandExecution.Local;
using Peldera.SourceResolver.FolderAnalysis;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.CacheProvider;
using Peldera.SourceResolver.Infrastructure.PermissionsManagement;
using Peldera.SourceResolver.Infrastructure.S3Storage;
using Peldera.SourceResolver.Infrastructure.S3Storage.Stubs;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;

namespace Peldera.SourceResolver.ScaResolver;

/// <summary>
/// Composition root of the source resolution for the command-line tool: the infrastructure, the
/// domain, the folder analysis, the local command executor, the configurations read from
/// environment variables, and every package-manager resolver module.
/// </summary>
public sealed class ScaResolverRegistrar : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterModule<InfrastructureRegistrar>();
        builder.RegisterModule<PackageManagersDomainRegistrar>();
        builder.RegisterModule<FolderAnalysisRegistrar>();
        builder.RegisterModule<LocalCommandExecutorRegistrar>();

        builder.RegisterConfiguration<ISourceResolverConfiguration>();
        // With cloud storage on, each command's record goes to the bucket through the S3 storage
        // service; otherwise the tool stores nothing and the storage service is a stub.
        // LocalCommandExecutorRegistrar registers IS3Configuration; it is only read here.
        if (new ConfigurationProvider().LoadFromEnvironmentVariables<IS3Configuration>().UseCloudStorage)
        {
            builder.RegisterModule<S3StorageServiceRegistrar>();
        }
        else
        {
            builder.RegisterType<S3StorageServiceStub>().As<IS3StorageService>().SingleInstance();
        }
        // Scans run as the current user, so no permissions are reassigned.
        builder.RegisterType<EmptyPermissionsManager>().As<IPermissionsManager>().SingleInstance();
        builder.RegisterType<EnvironmentFeatureFlagsEvaluator>().As<IContextFeatureFlagsEvaluator>().SingleInstance();
        builder.Register(_ => new DistributedCacheProviderDecorator(new InMemoryDistributedCacheProvider()))
            .As<IDistributedCacheProvider>().SingleInstance();

        builder.RegisterType<SourceResolver>().As<ISourceResolver>().InstancePerLifetimeScope();

        // Package-manager resolvers.
        builder.RegisterModule<Peldera.SourceResolver.Carthage.CarthageRegistrarModule>();
        builder.RegisterModule<Peldera.SourceResolver.CocoaPods.CocoaPodsRegistrarModule>();
        builder.RegisterModule<Peldera.SourceResolver.SwiftPm.SwiftPmRegistrarModule>();
        builder.RegisterModule<Peldera.SourceResolver.GoModules.GoModulesRegistrarModule>();
        builder.RegisterModule<Peldera.SourceResolver.Docker.DockerRegistrarModule>();
        builder.RegisterModule<Peldera.SourceResolver.Nuget.NugetRegistrarModule>();
        builder.RegisterModule<Peldera.SourceResolver.Poetry.PoetryRegistrarModule>();
        builder.RegisterModule<Peldera.SourceResolver.Composer.ComposerRegistrarModule>();
        builder.RegisterModule<Peldera.SourceResolver.Cpan.CpanRegistrarModule>();
        builder.RegisterModule<Peldera.SourceResolver.Unity.UnityRegistrarModule>();
        builder.RegisterModule<Peldera.SourceResolver.Npm.NpmRegistrarModule>();
        builder.RegisterModule<Peldera.SourceResolver.Yarn.YarnRegistrarModule>();
        builder.RegisterModule<Peldera.SourceResolver.Bower.BowerRegistrarModule>();
        builder.RegisterModule<Peldera.SourceResolver.RubyGems.RubyGemsRegistrarModule>();
        builder.RegisterModule<Peldera.SourceResolver.Pip.PipRegistrarModule>();
        builder.RegisterModule<Peldera.SourceResolver.Maven.MavenRegistrarModule>();
        builder.RegisterModule<Peldera.SourceResolver.Gradle.GradleRegistrarModule>();
        builder.RegisterModule<Peldera.SourceResolver.Ivy.IvyRegistrarModule>();
        builder.RegisterModule<Peldera.SourceResolver.Sbt.SbtRegistrarModule>();
    }
}
