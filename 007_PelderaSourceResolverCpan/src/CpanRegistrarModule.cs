/*
 * Registers every type in AssemblyAnchor's assembly under its interfaces, CpanService explicitly,
 * and the resolver keyed by the same name CpanResolveOptions carries.
 */
namespace Peldera.SourceResolver.Cpan;

using Autofac;
using PackageManagersDomain.DependencyResolution;
using Services;

public sealed class CpanRegistrarModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly)
            .AsImplementedInterfaces()
            .InstancePerDependency();

        builder.RegisterType<CpanService>()
            .AsImplementedInterfaces()
            .InstancePerDependency();

        builder.RegisterType<CpanDependencyResolver>()
            .Named<IDependencyResolver>(nameof(CpanDependencyResolver));
    }
}
