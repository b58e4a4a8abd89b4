using Autofac;
using MediatR.Extensions.Autofac.DependencyInjection;
using MediatR.Extensions.Autofac.DependencyInjection.Builder;
using System.Reflection;

namespace Peldera.SourceResolver.PackageManagersDomain
{
    /// <summary>
    /// Registrar for dependency injection
    /// </summary>
    public sealed class PackageManagersDomainRegistrar : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Every type in this assembly is registered under all its interfaces, with a new
            // instance for each resolve.
            builder.RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly)
                .AsImplementedInterfaces()
                .InstancePerDependency();

            // MediatR handlers are found in the same assembly, including open generic ones.
            var configuration = MediatRConfigurationBuilder
                .Create(typeof(AssemblyAnchor).Assembly)
                .WithAllOpenGenericHandlerTypesRegistered()
                .Build();

            builder.RegisterMediatR(configuration);
        }
    }
}
