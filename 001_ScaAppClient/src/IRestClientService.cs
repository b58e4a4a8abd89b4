/*
 * Creates REST clients: a microservice client state, and a RestSharp client bound to a given base
 * address.
 */
using System.Threading.Tasks;
using Peldera.MicroserviceCommunication.ApiClient;
using RestSharp;

namespace ScaAppClient
{
    public interface IRestClientService
    {
        Task<IMicroserviceRestClientState> CreateRestClient();

        Task<RestClient> CreateHttpClient(string baseAddress);
    }
}
