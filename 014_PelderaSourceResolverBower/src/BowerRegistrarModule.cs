/*
 * Autofac module that registers every type in this assembly, found through AssemblyAnchor, under
 * all its interfaces with a new instance per resolve. It also registers the resolver under its
 * class name as a named IDependencyResolver.
 */
using System.Diagnostics.CodeAnalysis;
using Autofac;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Bower;

[SuppressMessage("ReSharper", "UnusedType.Global")]
public sealed class BowerRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder
            .RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly)
            .AsImplementedInterfaces()
            .InstancePerDependency();

        builder.RegisterType<BowerDependencyResolver>()
            .Named<IDependencyResolver>(nameof(BowerDependencyResolver));
    }
}
