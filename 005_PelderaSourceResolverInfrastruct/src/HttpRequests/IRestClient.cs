/*
 * Wraps RestSharp request execution, with an overload that takes credentials. It also has helpers
 * to add basic authentication, remove a header and build the final request URI.
 */
using System;
using System.Threading.Tasks;
using RestSharp;

namespace Peldera.SourceResolver.Infrastructure.HttpRequests
{
    public interface IRestClient
    {
        Task<IRestResponse> ExecuteAsync(RestRequest request);
        Task<IRestResponse> ExecuteAsync(RestRequest request, string username, string password);
        void AddBasicAuthentication(RestRequest request, string username, string password);
        void RemoveHeader(RestRequest request, string header);
        Uri BuildUri(RestRequest request);
    }
}
