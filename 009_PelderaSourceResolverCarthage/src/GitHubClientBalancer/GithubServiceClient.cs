using Octokit;

namespace Peldera.SourceResolver.GitHubClientBalancer;

/// <summary>
/// One GitHub API client with the id the balancer knows it by.
/// </summary>
public sealed class GithubServiceClient
{
    public GithubServiceClient(int id, IGitHubClient client)
    {
        Id = id;
        Client = client;
    }

    public int Id { get; }

    public IGitHubClient Client { get; }

    public DateTime LastUsed { get; set; } = DateTime.MinValue;
}
