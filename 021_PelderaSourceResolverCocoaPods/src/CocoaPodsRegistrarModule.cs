/*
 * Autofac module registering each type of this assembly under its interfaces, new per resolve,
 * plus the resolver named as CocoaPodsResolveOptions names it.
 */
using Autofac;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.CocoaPods;

public sealed class CocoaPodsRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder
            .RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly)
            .AsImplementedInterfaces()
            .InstancePerDependency();

        builder
            .RegisterType<CocoaPodsDependencyResolver>()
            .Named<IDependencyResolver>(nameof(CocoaPodsDependencyResolver));
    }
}
