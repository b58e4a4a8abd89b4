/*
 * Autofac module that registers every type in this assembly under its interfaces with a new
 * instance per resolve. Specific npm services and command providers are then added again, keyed by
 * their class name, so that a consumer can request one implementation by name.
 */
using Autofac;
using Peldera.SourceResolver.Npm.Services;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Npm;

public sealed class NpmRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly).AsImplementedInterfaces().InstancePerDependency();
        // The key is nameof the class, so renaming the class changes the key that consumers must
        // request.
        builder.RegisterType<NpmService>().AsImplementedInterfaces().InstancePerDependency().Keyed<INpmService>(nameof(NpmService));
        builder.RegisterType<NpmPartialResultFallbackService>().AsImplementedInterfaces().InstancePerDependency().Keyed<INpmService>(nameof(NpmPartialResultFallbackService));
        builder.RegisterType<Npm6CommandProvider>().AsImplementedInterfaces().InstancePerDependency().Keyed<INpmCommandProvider>(nameof(Npm6CommandProvider));
        builder.RegisterType<Npm7CommandProvider>().AsImplementedInterfaces().InstancePerDependency().Keyed<INpmCommandProvider>(nameof(Npm7CommandProvider));
        // Registered by name only. Without AsImplementedInterfaces, this line makes the type
        // resolvable through the name alone.
        builder.RegisterType<NpmCommandExecutor>().Named<INpmCommandExecutor>(nameof(NpmCommandExecutor));
        builder.RegisterType<NpmDependencyResolver>().Named<IDependencyResolver>(nameof(NpmDependencyResolver));
    }
}
