/*
 * Registers every type in this assembly under all its interfaces, with a new instance per resolve,
 * and names PoetryDependencyResolver after its class.
 */
using Autofac;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Poetry;

public sealed class PoetryRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly)
            .AsImplementedInterfaces()
            .InstancePerDependency();

        // This name is the one PoetryResolveOptions passes to its base class.
        builder.RegisterType<PoetryDependencyResolver>()
            .Named<IDependencyResolver>(nameof(PoetryDependencyResolver));
    }
}
