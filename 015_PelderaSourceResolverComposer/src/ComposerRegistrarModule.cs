/*
 * Registers this assembly's types with Autofac, together with keyed Composer services and the
 * named resolver.
 */
using Autofac;
using Peldera.SourceResolver.Composer.Services;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Composer
{
    public sealed class ComposerRegistrarModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Every type in the assembly is registered against its interfaces, with a new instance
            // per resolve.
            builder.RegisterAssemblyTypes(new[] { typeof(AssemblyAnchor).Assembly })
                .AsImplementedInterfaces()
                .InstancePerDependency();
            
            // These keyed registrations are added after the assembly scan. The resolver looks them
            // up by these nameof keys.
            builder.RegisterType<ComposerService>()
                .AsImplementedInterfaces()
                .InstancePerDependency()
                .Keyed<IComposerService>(nameof(ComposerService));
            
            builder.RegisterType<ComposerFallbackService>()
                .AsImplementedInterfaces()
                .InstancePerDependency()
                .Keyed<IComposerService>(nameof(ComposerFallbackService));

            // The name is the same as the resolver name that ComposerResolveOptionsAnalyzer
            // assigns to each manifest file.
            builder.RegisterType<ComposerDependencyResolver>()
                .Named<IDependencyResolver>("ComposerDependencyResolver");
        }
    }
}
