/*
 * Executes a RestSharp request through a supplied client; the alias selects the local IRestClient
 * over RestSharp's type of the same name.
 */
using RestSharp;
using System.Threading.Tasks;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using IRestClient = Peldera.SourceResolver.Infrastructure.HttpRequests.IRestClient;

namespace Peldera.SourceResolver.Infrastructure.NetRc
{
    public interface INetRcService
    {
        public Task<IRestResponse> RequestCall(IRestClient httpClient, RestRequest request);
    }
}
