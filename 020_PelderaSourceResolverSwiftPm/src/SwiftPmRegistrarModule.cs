/*
 * Autofac module that wires up the SwiftPM resolver types.
 */
using System.IO.Abstractions;
using Autofac;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.SwiftPm.DependencyResolution;
using Peldera.SourceResolver.SwiftPm.Parser;
using Peldera.SourceResolver.SwiftPm.Parser.LockFile;

namespace Peldera.SourceResolver.SwiftPm;

public sealed class SwiftPmRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Every type in this assembly is exposed as each interface it implements, with a new
        // instance per resolve.
        builder.RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly)
               .AsImplementedInterfaces()
               .InstancePerDependency();

        // Also named, so it can be looked up by the resolver name that SwiftPmResolveOptions
        // carries.
        builder.RegisterType<SwiftDependencyResolver>()
               .Named<IDependencyResolver>("SwiftDependencyResolver");
    }
}
