/*
 * Wires the image resolver into an Autofac container. A scan of the business-logic and domain
 * assemblies first registers every type as a singleton under each interface it implements.
 * Configuration bindings, the S3 storage choice and explicit type registrations are then layered
 * on top. Autofac resolves a single service from its last registration, so the explicit lines
 * below win over the scan when one instance is asked for, while collections such as the YAML
 * extractors and package-name extractors gather all their registrations. The builder is returned
 * so calls can be chained.
 */
using System.Reflection;
using Autofac;
using ImageResolver.BusinessLogic;
using ImageResolver.BusinessLogic.AuthorizationToken.DockerHub;
using ImageResolver.BusinessLogic.Cache;
using ImageResolver.BusinessLogic.Os;
using ImageResolver.DockerCompose;
using ImageResolver.Domain;
using ImageResolver.Domain.FileExtractors.DockerCompose;
using ImageResolver.Domain.FileExtractors.Dockerfile;
using ImageResolver.Domain.FileExtractors.FilesExtractor;
using ImageResolver.Domain.FileExtractors.Helm;
using ImageResolver.Domain.PackageNameExtractor;
using ImageResolver.Domain.PackageNameExtractor.Extractors;
using ImageResolver.Domain.Yaml;
using ImageResolver.Helm;
using ImageResolver.Helm.Contracts;
using ImageResolver.ResolutionResultFormatHandler;
using Peldera.SourceResolver.Infrastructure.S3Storage;
using Peldera.SourceResolver.CommandExecution.Decorators;
using Peldera.SourceResolver.Infrastructure.CacheProvider;
using Peldera.CommandLineExecution.Abstractions;
using Peldera.CommandLineExecution.Implementations;
using Peldera.Infra;
using Moq;
using AssemblyAnchor = ImageResolver.BusinessLogic.AssemblyAnchor;

namespace ImageResolver;

public static class ContainerBuilderExtensions
{
    /// <summary>
    /// shouldRegisterS3StorageService defaults to true. Passing false replaces the real S3 service
    /// with a stub and leaves IS3Configuration unregistered, so the container can be built without
    /// S3 settings.
    /// </summary>
    public static ContainerBuilder RegisterImageResolver(this ContainerBuilder builder,
        bool shouldRegisterS3StorageService = true)
    {
        builder.RegisterAssemblyTypes(
                typeof(Domain.AssemblyAnchor).Assembly,
                typeof(AssemblyAnchor).Assembly,
                typeof(AssemblyAnchor).Assembly)
            .AsImplementedInterfaces()
            .SingleInstance();

        builder.RegisterConfiguration<IDockerHubConfiguration>();
        builder.RegisterConfiguration<IDockerCacheConfiguration>();
        builder.RegisterConfiguration<IImageResolverInfrastructureConfiguration>();
        
        if(shouldRegisterS3StorageService)
        {
            builder.RegisterConfiguration<IS3Configuration>();
            builder.RegisterS3StorageService();
        }
        else
        {
            // Add stub as implementation service
            var s3ServiceMock = new Mock<IS3StorageService>();
            // The Moq object uses loose behaviour by default, so its members do nothing and return
            // default values. The one instance is shared by every consumer.
            builder.RegisterInstance(s3ServiceMock.Object).As<IS3StorageService>();
        }

        // SingleInstance keeps one command-line service for the container's lifetime. The
        // registrations further down that omit SingleInstance produce a new instance on each
        // resolution.
        builder.RegisterType<LocalCommandLineService>().As<ICommandLineService>().SingleInstance();
        // Registering a ready-made object means this one decorator is shared under every interface
        // it implements.
        builder.RegisterInstance(new DistributedCacheProviderDecorator()).AsImplementedInterfaces();
        builder.RegisterType<ImageSourceCodeResolver>().As<IImageSourceCodeResolver>().SingleInstance();
        builder.RegisterType<FilesExtractor>().As<IFilesExtractor>().SingleInstance();
        builder.RegisterType<ResolutionResultFormatHandler.ResolutionResultFormatHandler>().As<IResolutionResultFormatHandler>().SingleInstance();
        // Both YAML extractors are registered as IYamlImageExtractor, so the format handler
        // receives them together as an IEnumerable. Each must report a Name that the handler's
        // file dictionary contains.
        builder.RegisterType<HelmYamlImageExtractor>().As<IYamlImageExtractor>().AsImplementedInterfaces();
        builder.RegisterType<DockerComposeImageExtractor>().As<IYamlImageExtractor>().AsImplementedInterfaces();
        builder.RegisterType<HelmFileExtractor>().As<IHelmFileExtractor>().AsImplementedInterfaces();
        builder.RegisterType<ImageNameFinder>().As<IImageNameFinder>().AsImplementedInterfaces();
        builder.RegisterType<ValuesFileFinder>().As<IValuesFileFinder>().AsImplementedInterfaces();
        builder.RegisterType<DockerComposeFileExtractor>().As<IDockerComposeFileExtractor>().AsImplementedInterfaces();
        builder.RegisterType<DockerFileExtractor>().As<IDockerFileExtractor>().AsImplementedInterfaces();

        builder.RegisterType<PackageNameBuilder>().As<IPackageNameBuilder>().AsImplementedInterfaces();
        // Both extractors join the IPackageNameExtractor collection. A single resolution of that
        // interface returns IosPackageNameExtractor, because it is registered last.
        builder.RegisterType<MavenPackageNameExtractor>().As<IPackageNameExtractor>().AsImplementedInterfaces();
        builder.RegisterType<IosPackageNameExtractor>().As<IPackageNameExtractor>().AsImplementedInterfaces();
        
        builder.RegisterType<OsInfoProvider>().As<IOsInfoProvider>().AsImplementedInterfaces();
        
        return builder;
    }
}
