/*
 * Keeps one GitHub API client per configured token and hands out the least recently used one.
 * CreateClients must run before GetClient, which otherwise throws; it builds the new list outside
 * the lock and swaps it in whole. Callers report each use through UpdateClient, which moves that
 * client's LastUsed forward so the next GetClient favours another; unknown ids are ignored.
 */
using Octokit;
using Octokit.Internal;

namespace Peldera.SourceResolver.GitHubClientBalancer;

public sealed class GithubClientBalancer : IClientBalancer<GithubServiceClient>
{
    private const string ProductName = "Peldera-SourceResolver";
    private readonly IGithubClientBalancerConfiguration _configuration;
    private readonly object _lock = new();
    private IReadOnlyList<GithubServiceClient> _clients = Array.Empty<GithubServiceClient>();

    public GithubClientBalancer(IGithubClientBalancerConfiguration configuration)
    {
        _configuration = configuration;
    }

    public void CreateClients(IHttpClient httpClient)
    {
        var tokens = (_configuration.GithubToken ?? string.Empty)
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // An empty or all-separator value such as "," yields one anonymous client; "a, b" yields
        // clients with ids 0 and 1.
        var credentials = tokens.Length == 0
            ? new[] { Credentials.Anonymous }
            : tokens.Select(token => new Credentials(token)).ToArray();
        // Trailing slashes are trimmed and exactly one is added back, so relative API paths
        // resolve under the base path.
        var baseAddress = new Uri(_configuration.GithubApiUrl.TrimEnd('/') + "/");

        var clients = credentials
            .Select((credential, index) => new GithubServiceClient(index, new GitHubClient(new Connection(
                new ProductHeaderValue(ProductName), baseAddress, new InMemoryCredentialStore(credential),
                httpClient, new SimpleJsonSerializer()))))
            .ToList();

        lock (_lock)
        {
            _clients = clients;
        }
    }

    public GithubServiceClient GetClient()
    {
        lock (_lock)
        {
            if (_clients.Count == 0)
            {
                throw new InvalidOperationException("No GitHub clients were created");
            }

            return _clients.OrderBy(client => client.LastUsed).First();
        }
    }

    public void UpdateClient(int id, DateTime lastUsed)
    {
        lock (_lock)
        {
            var client = _clients.FirstOrDefault(c => c.Id == id);
            if (client != null)
            {
                client.LastUsed = lastUsed;
            }
        }
    }
}
