/*
 * Counts a scan's container vulnerabilities by severity, using a GraphQL endpoint at the server's
 * /graphql/graphql path. GetContainerVulnerabilitiesCountersAsync first adds an authorization
 * header from the access-control client and requests the first 100 items. When totalCount is
 * larger, it fetches further pages of 100 and appends their items, then tallies the merged list in
 * CountContainerVulnerabilities. Each query is a GraphQLRequest posted through SendQueryAsync, and
 * only the data member of the answer is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using ScaAppClient.ServiceClients.AccessControl;
using ScaAppClient.ServiceClients.RiskReport.DTO;
using ScaAppClient.ServiceClients.RiskReport.DTO.BFF;

namespace ScaAppClient.ServiceClients.RiskReport;

public class BffServiceClient : IBffServiceClient
{
    private readonly IExtendedLogger _logger;
    /// <summary>
    /// Created once per instance with its base address fixed to the GraphQL endpoint.
    /// SendQueryAsync posts to that address, and headers added to DefaultRequestHeaders go with
    /// every later request from this instance.
    /// </summary>
    private readonly HttpClient _client;
    private readonly IAccessControlClient _accessControlClient;

    public BffServiceClient(IExtendedLogger logger, IScaAppClientConfiguration clientConfiguration,
        IAccessControlClient accessControlClient)
    {
        _logger = logger;
        _accessControlClient = accessControlClient;
        _client = new HttpClient
        {
            BaseAddress = new Uri($"{clientConfiguration.ServerUrl}/graphql/graphql"),
        };
    }

    public async Task<ContainerVulnerabilitiesCount> GetContainerVulnerabilitiesCountersAsync(Guid scanId)
    {
        try
        {
            var authHeader = await _accessControlClient.GetAuthorizationHeaderAsync();
            // Item1 is the header name and Item2 its value. It is set on the client's defaults
            // because SendQueryAsync adds no per-request headers.
            _client.DefaultRequestHeaders.Add(authHeader.Item1, authHeader.Item2);
            var response = await SendQueryAsync<ContainerVulnerabilityResultsDto>(
                CreateContainerCounterQueryBody(scanId));

            // The first query returns at most 100 items. For example, a totalCount of 250 gives
            // totalPages 3, so pages 1 and 2 are fetched with skip 100 and 200; a count of exactly
            // 100 fetches nothing more.
            if (response.Data.ContainerVulnerabilities.TotalCount > 100)
            {
                var totalPages = (int)Math.Ceiling(
                    response.Data.ContainerVulnerabilities.TotalCount / (double)100);

                for (var page = 1; page < totalPages; page++)
                {
                    var pageResponse = await SendQueryAsync<ContainerVulnerabilityResultsDto>(
                        CreateContainerCounterQueryBody(scanId, 100 * page, 100));

                    // Items is an IEnumerable, so Concat builds a lazy chain that is enumerated
                    // only when the counts are taken.
                    response.Data.ContainerVulnerabilities.Items =
                        response.Data.ContainerVulnerabilities.Items.Concat(
                            pageResponse.Data.ContainerVulnerabilities.Items);
                }
            }

            var containerCounterResults = new ContainerVulnerabilitiesCount();
            return CountContainerVulnerabilities(response.Data.ContainerVulnerabilities.Items,
                containerCounterResults);
        }
        catch (Exception ex)
        {
            _logger.Error("Could not get container vulnerabilities counters from BFF service", ex,
                new { scanId });
            // Any failure ends here, so callers get null rather than an exception. This includes a
            // non-success status from EnsureSuccessStatusCode and a missing data member that makes
            // response.Data null.
            return null;
        }
    }

    private static GraphQLRequest CreateContainerCounterQueryBody(Guid scanId, int skip = 0,
        int take = 100)
    {
        return new GraphQLRequest
        {
            Query =
                "query ($scanId: UUID!, $take: Int!, $skip: Int!) {containerVulnerabilities (scanId: $scanId, take: $take, skip: $skip) { totalCount, items { cve, severity } } }",
            Variables = new
            {
                scanId,
                take,
                skip
            }
        };
    }

    /// <summary>
    /// Sends the request as a GraphQL POST of {query, variables} and reads the data of the answer.
    /// </summary>
    private async Task<GraphQLResponse<T>> SendQueryAsync<T>(GraphQLRequest request)
    {
        using var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
        using var response = await _client.PostAsync(_client.BaseAddress, content);
        response.EnsureSuccessStatusCode();
        return JsonConvert.DeserializeObject<GraphQLResponse<T>>(await response.Content.ReadAsStringAsync());
    }

    private sealed class GraphQLRequest
    {
        [JsonProperty("query")] public string Query { get; set; }
        [JsonProperty("variables")] public object Variables { get; set; }
    }

    private sealed class GraphQLResponse<T>
    {
        [JsonProperty("data")] public T Data { get; set; }
    }

    private static ContainerVulnerabilitiesCount CountContainerVulnerabilities(
        IEnumerable<ContainerVulnerabilityDto> results,
        ContainerVulnerabilitiesCount containerVulnerabilitiesCounters)
    {
        // Matching is exact and case-sensitive. For severities High, high and null, the result is
        // one High and two Unknown.
        foreach (var containerVulnerability in results)
        {
            switch (containerVulnerability.Severity)
            {
                case "High":
                    containerVulnerabilitiesCounters.HighVulnerabilityCount++;
                    break;
                case "Medium":
                    containerVulnerabilitiesCounters.MediumVulnerabilityCount++;
                    break;
                case "Low":
                    containerVulnerabilitiesCounters.LowVulnerabilityCount++;
                    break;
                default:
                    containerVulnerabilitiesCounters.UnknownVulnerabilityCount++;
                    break;
            }
        }

        return containerVulnerabilitiesCounters;
    }
}
