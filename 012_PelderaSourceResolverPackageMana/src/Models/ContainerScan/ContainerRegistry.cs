/*
 * Registries a container image can come from, with Unknown as the default.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Models.ContainerScan;

public enum ContainerRegistry
{
    Unknown,
    DockerHub,
    AwsEcr,
    Microsoft
}
