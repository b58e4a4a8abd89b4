using Autofac;
using Peldera.FileHashing.FileHashesCalculator;

namespace Peldera.SourceResolver.FolderAnalysis;

/// <summary>
/// Module-level DI wiring for the <c>FolderAnalysis</c> module.
///
/// Scans this assembly and registers every type against all of its implemented
/// interfaces, instance-per-dependency. Also registers the hashing
/// infrastructure via the <c>Peldera.FileHashing</c> <c>ContainerBuilderExtensions</c> helper.
///
/// <para>
/// What is NOT registered here: <c>IProjectContextProvider</c>,
/// <c>IUserContextProvider</c>, <c>IScanArgumentsProvider</c>,
/// <c>IPermissionsManager</c>, <c>IFileSystem</c> and <c>IExtendedLogger</c>
/// are host-level services that must be registered by the root composition.
/// </para>
/// </summary>
public sealed class FolderAnalysisRegistrar : Module
{
    /// <inheritdoc />
    protected override void Load(ContainerBuilder builder)
    {
        // Scan this assembly and register every type against all of its
        // implemented interfaces, instance-per-dependency.
        builder
            .RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly)
            .AsImplementedInterfaces()
            .InstancePerDependency();

        // Hashing infrastructure lives in the Peldera.FileHashing assembly,
        // which exposes its own registration extension.
        builder.RegisterFileHashesCalculator();
    }
}
