/*
 * Creates authorized REST clients in two shapes: a microservice client state that carries the
 * authorization token, and a bare RestClient whose default header holds the authorization value.
 * Both shapes route traffic through the proxy from IClientProxyService. That proxy is looked up
 * again for each client built, and it is null when none is configured.
 */
using Peldera.MicroserviceCommunication.ApiClient;
using RestSharp;
using ScaAppClient.ServiceClients.AccessControl;
using System.Threading.Tasks;

namespace ScaAppClient
{
    public class RestClientService : IRestClientService
    {
        private readonly IClientProxyService _clientProxyService;
        private readonly IAccessControlClient _accessControlClient;
        private readonly IMicroserviceRestClient _microserviceRestClient;

        public RestClientService(IMicroserviceRestClient microserviceRestClient, IAccessControlClient accessControlClient,
            IClientProxyService clientProxyService)
        {
            _microserviceRestClient = microserviceRestClient;
            _accessControlClient = accessControlClient;
            _clientProxyService = clientProxyService;
        }

        public async Task<IMicroserviceRestClientState> CreateRestClient()
        {
            var authToken = await _accessControlClient.GetAuthorizationTokenAsync();
            var restClientState = _microserviceRestClient.UseAuthorization(authToken);
            // Swaps in RestClientFactory so that the clients the state builds from a base URL get
            // the configured proxy.
            restClientState.Options.RestClientFactory = RestClientFactory;

            return restClientState;
        }
        
        public async Task<RestClient> CreateHttpClient(string baseAddress)
        {
            var httpClient = new RestClient(baseAddress)
            {
                Proxy = _clientProxyService.GetClientProxy()
            };
            // The header is fetched on every call, so each new client carries the value current at
            // creation time.
            var (name, value) = await _accessControlClient.GetAuthorizationHeaderAsync();
            httpClient.AddDefaultHeader(name, value);
            return httpClient;
        }

        private RestClient RestClientFactory(string baseUrl)
        {
            var httpClient = new RestClient(baseUrl)
            {
                Proxy = _clientProxyService.GetClientProxy()
            };
            return httpClient;
        }
    }
}
