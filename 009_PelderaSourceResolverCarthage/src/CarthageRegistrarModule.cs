/*
 * Autofac module for the Carthage resolver. It registers every scanned type in this assembly under
 * its interfaces, one instance per dependency. It then registers CarthageDisposableFolder as one
 * instance per lifetime scope and the resolver under a name. Finally it adds the GitHub client
 * balancer and the cache configuration.
 */
using Autofac;
using Peldera.SourceResolver.Carthage.Cache;
using Peldera.SourceResolver.Carthage.Providers;
using Peldera.SourceResolver.GitHubClientBalancer.Autofac;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Carthage
{
    public sealed class CarthageRegistrarModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly)
                .AsImplementedInterfaces()
                .InstancePerDependency();
            
            builder.RegisterType<CarthageDisposableFolder>()
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();

            // Consumers reach this resolver by the name "CarthageDependencyResolver", matching the
            // resolver name passed in CarthageResolveOptions.
            builder.RegisterType<CarthageDependencyResolver>()
                .Named<IDependencyResolver>(nameof(CarthageDependencyResolver));

            builder.RegisterGithubClientBalancer();
            Peldera.Infra.AutofacConfigurationExtensions.RegisterConfiguration<ICarthageCacheConfiguration>(builder);
        }
    }
}
