/*
 * Registers the Docker resolver's types with Autofac.
 */
using Autofac;
using System.Reflection;
using Peldera.Infra;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Docker;

public sealed class DockerRegistrarModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Every type in this assembly is registered per dependency under its interfaces, except
        // these two. The options provider is skipped so that its single-instance registration
        // below is its only one, and the S3 decorator is skipped so it isn't picked up here as an
        // IImageResolverLogHandler.
        builder.RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly)
            .Where(t => t.Name != nameof(DockerResolveOptionsProvider))
            .Where(t => t.Name != nameof(ImageResolver.LogHandler.ImageResolverS3LogDecorator))
            .AsImplementedInterfaces().InstancePerDependency();

        builder.RegisterType<DockerDependencyResolver>().Named<IContainerResolver>(nameof(DockerDependencyResolver));
        builder.RegisterType<DockerResolveOptionsProvider>().As<IDockerResolveOptionsProvider>().SingleInstance();
        builder.RegisterConfiguration<IImageResolverConfiguration>();
    }
}
