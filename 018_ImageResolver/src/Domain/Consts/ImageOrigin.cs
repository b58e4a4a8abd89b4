namespace ImageResolver.Domain.Consts;

/// <summary>
/// Where an image reference was found.
/// </summary>
public enum ImageOrigin
{
    UserInput,
    Dockerfile,
    DockerCompose,
    HelmChart
}
