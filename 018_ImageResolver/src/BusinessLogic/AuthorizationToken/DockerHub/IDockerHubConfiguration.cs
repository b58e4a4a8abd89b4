using Peldera.Infra;

namespace ImageResolver.BusinessLogic.AuthorizationToken.DockerHub;

/// <summary>
/// Docker Hub credentials for pulling images; empty means anonymous pulls.
/// </summary>
public interface IDockerHubConfiguration
{
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string DockerhubUsername { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string DockerhubToken { get; }
}
