/*
 * Registers every type in AssemblyAnchor's assembly under its interfaces, one instance per
 * resolve, plus both NuGet resolvers as IDependencyResolver keyed by their class names, the same
 * strings their ResolveOptions carry.
 */
using Autofac;
using Autofac.Features.ResolveAnything;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Nuget;

public sealed class NugetRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly).AsImplementedInterfaces().InstancePerDependency();
        builder.RegisterType<NugetDependencyResolver>().Named<IDependencyResolver>(nameof(NugetDependencyResolver));
        builder.RegisterType<NugetLegacyDependencyResolver>().Named<IDependencyResolver>(nameof(NugetLegacyDependencyResolver));
    }
}
