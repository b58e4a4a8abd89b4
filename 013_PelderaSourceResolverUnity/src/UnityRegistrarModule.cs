/*
 * Autofac module that registers every concrete type in this assembly as its implemented
 * interfaces, with a new instance per resolve. It also registers the resolver as an
 * IDependencyResolver named by its class name, the same name UnityResolveOptions passes to its
 * base.
 */
using Autofac;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.Unity.DependencyResolution;

namespace Peldera.SourceResolver.Unity;

public sealed class UnityRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly)
            .AsImplementedInterfaces()
            .InstancePerDependency();

        builder.RegisterType<UnityDependencyResolver>()
            .Named<IDependencyResolver>(nameof(UnityDependencyResolver));
    }
}
