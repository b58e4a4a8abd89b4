/*
 * Autofac module that registers every type in this assembly under its implemented interfaces,
 * creating a new instance per resolution. It then adds keyed registrations for the two pip
 * dependency resolvers and the two resolution services, so consumers pick one by name through
 * IIndex.
 */
using Autofac;
using Autofac.Builder;
using Autofac.Features.Indexed;
using Autofac.Features.Scanning;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Pip.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Pip;

public sealed class PipRegistrarModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly).AsImplementedInterfaces().InstancePerDependency();

        builder.RegisterType<PipRequirementsDependencyResolver>().Named<IDependencyResolver>("PipRequirementsDependencyResolver");
        builder.RegisterType<PipSetupToolsDependencyResolver>().Named<IDependencyResolver>("PipSetupToolsDependencyResolver");
        // nameof keys here must match the nameof lookups consumers use, such as
        // RequirementsResolution.
        builder.RegisterType<SetupToolsResolution>().Named<IPipResolutionService>(nameof(SetupToolsResolution));
        builder.RegisterType<RequirementsResolution>().Named<IPipResolutionService>(nameof(RequirementsResolution));
    }
}
