/*
 * Autofac module that registers every type in this assembly under its implemented interfaces, with
 * a new instance for each resolve. It also registers SbtDependencyResolver as an
 * IDependencyResolver keyed by its class name.
 */
using Autofac;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Sbt;

public sealed class SbtRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly)
            .AsImplementedInterfaces()
            .InstancePerDependency();
        
        // The key equals the nameof(SbtDependencyResolver) stored in ResolveOptions by
        // SbtResolveOptionsAnalyzer, which is how a configured file finds this resolver.
        builder.RegisterType<SbtDependencyResolver>()
            .Named<IDependencyResolver>(nameof(SbtDependencyResolver));
    }
}
