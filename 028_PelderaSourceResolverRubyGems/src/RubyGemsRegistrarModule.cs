/*
 * Registers every type in this assembly under all its interfaces, with a new instance on each
 * resolve. It also registers the resolver as a named IDependencyResolver under its class name.
 */
using Autofac;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.RubyGems;

public sealed class RubyGemsRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly)
            .AsImplementedInterfaces()
            .InstancePerDependency();

        // The key is the same name the options class passes to its base constructor.
        builder.RegisterType<RubyGemsDependencyResolver>().Named<IDependencyResolver>(nameof(RubyGemsDependencyResolver));
    }
}
