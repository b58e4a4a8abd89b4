/*
 * Registers every type in this assembly under its implemented interfaces, with a new instance per
 * resolve, and additionally registers the resolver under the name that GoModulesResolveOptions
 * passes to its base constructor.
 */
using Autofac;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.GoModules;

public sealed class GoModulesRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly)
            .AsImplementedInterfaces()
            .InstancePerDependency();

        builder.RegisterType<GoModulesDependencyResolver>()
            .Named<IDependencyResolver>("GoModulesDependencyResolver");
    }
}
