/*
 * Autofac module that registers every concrete type in this assembly as its interfaces, with a new
 * instance per resolve, and registers the resolver again under a name.
 */
using Module = Autofac.Module;

namespace Peldera.SourceResolver.Maven;

public sealed class MavenRegistrarModule : Module
{
    /// <inheritdoc/>
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly)
            .AsImplementedInterfaces()
            .InstancePerDependency();

        // The name matches the one that MavenResolveOptions passes to its base.
        builder.RegisterType<MavenDependencyResolver>().Named<IDependencyResolver>("MavenDependencyResolver");
    }
}
