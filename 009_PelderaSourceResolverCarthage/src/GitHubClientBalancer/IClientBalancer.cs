using Octokit.Internal;

namespace Peldera.SourceResolver.GitHubClientBalancer;

/// <summary>
/// Hands out one of several API clients, spreading requests over them by their last use.
/// </summary>
public interface IClientBalancer<T>
{
    /// <summary>
    /// Replaces the clients with one client per configured token, all sending through the given
    /// HTTP client.
    /// </summary>
    void CreateClients(IHttpClient httpClient);

    /// <summary>
    /// The client used longest ago; the first one on a tie.
    /// </summary>
    T GetClient();

    /// <summary>
    /// Records when the client with this id was last used.
    /// </summary>
    void UpdateClient(int id, DateTime lastUsed);
}
