using Autofac;
using MediatR;
using System.Reflection;
using Module = Autofac.Module;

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
            // MediatR 12 registered by hand: the mediator resolves handlers through the scope.
            builder.Register<IServiceProvider>(c => (IServiceProvider)c.Resolve<ILifetimeScope>());
            builder.RegisterType<Mediator>().As<IMediator>().InstancePerLifetimeScope();
            builder.RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly)
                .AsClosedTypesOf(typeof(IRequestHandler<,>));
            builder.RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly)
                .AsClosedTypesOf(typeof(IRequestHandler<>));
        }
    }
}
