using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Newtonsoft.Json;
using GraphQL;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;
using ScaAppClient.ServiceClients.AccessControl;
using ScaAppClient.ServiceClients.RiskReport.DTO;
using ScaAppClient.ServiceClients.RiskReport.DTO.BFF;

namespace ScaAppClient.ServiceClients.RiskReport;

public class BffServiceClient : IBffServiceClient
{
    private readonly IExtendedLogger _logger;
    private readonly GraphQLHttpClient _client;
    private readonly IAccessControlClient _accessControlClient;

    public BffServiceClient(IExtendedLogger logger, IScaAppClientConfiguration clientConfiguration,
        IAccessControlClient accessControlClient)
    {
        _logger = logger;
        _accessControlClient = accessControlClient;
        _client = new GraphQLHttpClient(new GraphQLHttpClientOptions
        {
            EndPoint = new Uri($"{clientConfiguration.ServerUrl}/graphql/graphql"),
        }, new NewtonsoftJsonSerializer());
    }

    /// <summary>
    /// Returns null on any failure, after logging it, instead of throwing.
    /// </summary>
    public async Task<ContainerVulnerabilitiesCount> GetContainerVulnerabilitiesCountersAsync(Guid scanId)
    {
        try
        {
            var authHeader = await _accessControlClient.GetAuthorizationHeaderAsync();
            // Headers.Add appends to the shared HttpClient on every call, so repeated calls add
            // the authorization header again each time.
            _client.HttpClient.DefaultRequestHeaders.Add(authHeader.Item1, authHeader.Item2);
            var response = await _client.SendQueryAsync<ContainerVulnerabilityResultsDto>(
                CreateContainerCounterQueryBody(scanId));

            // The first query returns items 0 to 99. Further pages are fetched only when the total
            // exceeds that one page.
            if (response.Data.ContainerVulnerabilities.TotalCount > 100)
            {
                // For example, a TotalCount of 250 gives 3 pages; the loop then fetches skip 100
                // and skip 200, each taking 100.
                var totalPages = (int)Math.Ceiling(
                    response.Data.ContainerVulnerabilities.TotalCount / (double)100);

                for (var page = 1; page < totalPages; page++)
                {
                    var pageResponse = await _client.SendQueryAsync<ContainerVulnerabilityResultsDto>(
                        CreateContainerCounterQueryBody(scanId, 100 * page, 100));

                    // Each page is appended lazily with Concat, and the items are only enumerated
                    // when they are counted.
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
            return null;
        }
    }

    /// <summary>
    /// The defaults fetch the first page of 100 items.
    /// </summary>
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
    /// Severity matching is exact and case-sensitive; any other value, including null, is counted
    /// as unknown.
    /// </summary>
    private static ContainerVulnerabilitiesCount CountContainerVulnerabilities(
        IEnumerable<ContainerVulnerabilityDto> results,
        ContainerVulnerabilitiesCount containerVulnerabilitiesCounters)
    {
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
