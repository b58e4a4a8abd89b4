/*
 * Registers the Gradle assembly's types with Autofac. Most types are bound to their interfaces
 * with a new instance per dependency. Preprocessors and fallback templates are instead registered
 * by key and as their concrete type, so they can be selected by name. The resolver also gets a
 * name, so callers can ask for it alongside other resolvers.
 */
using Autofac;
using Peldera.SourceResolver.Gradle.Fallback.Templates;
using Peldera.SourceResolver.Gradle.Fallback.Templates.FallbackToMaven;
using Peldera.SourceResolver.Gradle.PreProcessors;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Gradle;

public sealed class GradleRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Leaving preprocessors and templates out here keeps them from also being resolvable as
        // unkeyed interface implementations.
        builder.RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly)
            .Where(t => !t.GetInterfaces().Contains(typeof(IPreProcessor)))
            .Where(t => !t.GetInterfaces().Contains(typeof(IFallbackTemplate)))
            .AsImplementedInterfaces()
            .InstancePerDependency();

        // The name matches the resolver name that GradleResolveOptions passes to its base class.
        builder.RegisterType<GradleDependencyResolver>().Named<IDependencyResolver>("GradleDependencyResolver");
        builder.RegisterType<CommentsPreProcessor>().Keyed<IPreProcessor>("CommentsPreProcessor").AsSelf()
            .InstancePerDependency();
        builder.RegisterType<DeprecatedMethodsPreProcessor>().Keyed<IPreProcessor>("DeprecatedMethodsPreProcessor").AsSelf()
            .InstancePerDependency();
        builder.RegisterType<CommonTemplate>().Keyed<IFallbackTemplate>("CommonTemplate").AsSelf()
            .InstancePerDependency();
        builder.RegisterType<AndroidTemplate>().Keyed<IFallbackTemplate>("AndroidTemplate").AsSelf()
            .InstancePerDependency();
        builder.RegisterType<MavenTemplate>().Keyed<IFallbackTemplate>("MavenTemplate").AsSelf()
            .InstancePerDependency();
    }
}
