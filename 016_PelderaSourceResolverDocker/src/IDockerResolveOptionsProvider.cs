namespace Peldera.SourceResolver.Docker;

/// <summary>
/// Represents container resolve options provider service
/// </summary>
public interface IDockerResolveOptionsProvider
{
    /// <summary>
    /// Sets the dockerResolveOptions
    /// </summary>
    void SetDockerResolveOptions(DockerResolveOptions dockerResolveOptions);

    /// <summary>
    /// Returns the dockerResolveOptions
    /// </summary>
    DockerResolveOptions GetDockerResolveOptions();
}
