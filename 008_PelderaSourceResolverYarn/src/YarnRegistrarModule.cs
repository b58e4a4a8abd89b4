/*
 * Autofac module that registers every type in this assembly against its interfaces, a new instance
 * per resolve, and the resolver again under a name.
 */
using Autofac;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Yarn;

public sealed class YarnRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly).AsImplementedInterfaces().InstancePerDependency();
        // The name matches the string YarnResolveOptions passes to its base constructor.
        builder.RegisterType<YarnDependencyResolver>().Named<IDependencyResolver>("YarnDependencyResolver");
    }
}
