using Autofac;
using Peldera.SourceResolver.Infrastructure.S3Storage;

namespace ImageResolver;

/// <summary>
/// Registers the S3 storage service of the infrastructure library (its registrar module).
/// </summary>
public static class S3StorageServiceRegistrationExtensions
{
    public static ContainerBuilder RegisterS3StorageService(this ContainerBuilder builder)
    {
        builder.RegisterModule<S3StorageServiceRegistrar>();
        return builder;
    }
}
