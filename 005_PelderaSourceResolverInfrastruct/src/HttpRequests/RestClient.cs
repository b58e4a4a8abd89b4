/*
 * Wraps a RestSharp client built once with a 15-second timeout and the scan's proxy, and runs
 * every request under the scan-wide cancellation token, with helpers for basic authentication,
 * header removal and URI building.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

using RestSharp;
using RestSharp.Authenticators;

namespace Peldera.SourceResolver.Infrastructure.HttpRequests;

public sealed class RestClient : IRestClient
{
    private readonly IClientProxyService _clientProxy;
    private readonly RestSharp.IRestClient _httpClient;
    private readonly CancellationToken _scanCancellationToken;

    public RestClient(
         ICancellationTokenProvider cancellationTokenProvider,
        IClientProxyService clientProxy)
    {
        _clientProxy = clientProxy;
        // The proxy is resolved here once; an error building it is rethrown from GetClientProxy,
        // so construction fails.
        _httpClient = CreateHttpClient();
        _scanCancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    public async Task<IRestResponse> ExecuteAsync(RestRequest request)
        => await _httpClient.ExecuteAsync(request, _scanCancellationToken);

    public async Task<IRestResponse> ExecuteAsync(RestRequest request, string username, string password)
    {
        // The authenticator adds an Authorization header to the request itself, so the credentials
        // stay on it if the request is reused.
        new HttpBasicAuthenticator(username, password).Authenticate(_httpClient, request);
        return await ExecuteAsync(request);
    }

    public void AddBasicAuthentication(RestRequest request, string username, string password)
        => new HttpBasicAuthenticator(username, password).Authenticate(_httpClient, request);

    public void RemoveHeader(RestRequest request, string header)
    {
        // Only the first parameter with that name is removed, whatever its parameter type.
        var headerParam = request.Parameters.FirstOrDefault(a => a.Name == header);
        if (headerParam != null)
            request.Parameters.Remove(headerParam);
    }

    public System.Uri BuildUri(RestRequest request)
        => _httpClient.BuildUri(request);

    private RestSharp.RestClient CreateHttpClient()
    => new RestSharp.RestClient { Timeout = 15000, Proxy = _clientProxy.GetClientProxy() };
}
