using Peldera.Infra;

namespace Peldera.SourceResolver.GitHubClientBalancer;

/// <summary>
/// Read from environment variables of the same names.
/// </summary>
public interface IGithubClientBalancerConfiguration
{
    /// <summary>
    /// One or more GitHub tokens separated by commas; without one, a single anonymous client is
    /// used.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string GithubToken { get; set; }

    /// <summary>
    /// Base address of the GitHub REST API.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "https://api.github.com/")]
    string GithubApiUrl { get; set; }
}
