/*
 * Autofac module that registers the two storage configuration interfaces. It also registers the
 * storage service and the client factory, each under its implemented interfaces and its own type.
 */
using Autofac;
using Peldera.Infra;

namespace Peldera.SourceResolver.Infrastructure.S3Storage;

public sealed class S3StorageServiceRegistrar : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        Ensure.NotNull(nameof(builder), builder);

        builder.RegisterConfiguration<IStorageConfig>();
        builder.RegisterConfiguration<ILocalStorageServiceConfiguration>();
        builder.RegisterType<S3StorageService>().AsImplementedInterfaces().AsSelf();
        builder.RegisterType<ClientFactory>().AsImplementedInterfaces().AsSelf();
    }
}
