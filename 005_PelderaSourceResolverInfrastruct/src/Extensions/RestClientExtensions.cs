/*
 * Checks whether a URL answers a HEAD request and returns true when it is unreachable; the
 * variants differ in timeout, in who judges the response and in how a WebException is read.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using RestSharp;
using System;
using System.Net;
using System.Threading.Tasks;
using IRestClient = Peldera.SourceResolver.Infrastructure.HttpRequests.IRestClient;

namespace Peldera.SourceResolver.Infrastructure.Extensions;

public static class RestClientExtensions
{
    public static async Task<bool> IsUrlUnreachableWithTimeout(this IRestClient restClient,
        Func<IRestResponse, string, bool> validateResponse, IExtendedLogger logger, string url)
    {
        // Timeout is in milliseconds, so this request gives up after five seconds; the caller's
        // callback alone decides unreachability from the response.
        var request = new RestRequest(url, Method.HEAD) { Timeout = 5000
        };
        try
        {
            var response = await restClient.ExecuteAsync(request);
            return validateResponse(response, url);
        }
        catch (WebException e)
        {
            logger.Warning("Unexpected error validating if the url is reachable.", e);
            return true;
        }
    }

    public static async Task<bool> UrlIsUnreachable(this IRestClient restClient, string url)
    {
        var request = new RestRequest(url.Trim(), Method.HEAD);
        try
        {
            var response = await restClient.ExecuteAsync(request);
            // Any status other than 200, including redirects and 204, counts as unreachable.
            return !(response.StatusCode == HttpStatusCode.OK);
        }
        catch (WebException)
        {
            return true;
        }
    }

    public static async Task<bool> UrlIsUnreachableAllow302Message(this IRestClient restClient, string url)
    {
        var request = new RestRequest(url, Method.HEAD);

        try
        {
            var response = await restClient.ExecuteAsync(request);
            return !(response.StatusCode == HttpStatusCode.OK);
        }
        catch (WebException e)
        {
            // A WebException whose message mentions 302 is taken as reachable; any other message
            // means unreachable.
            return !e.Message.Contains("302");
        }
    }
}
