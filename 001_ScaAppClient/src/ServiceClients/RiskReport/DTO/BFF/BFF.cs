/*
 * Shapes of the GraphQL answer for container vulnerabilities: a totalCount and one page of items,
 * each with a CVE id and a severity.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ScaAppClient.ServiceClients.RiskReport.DTO.BFF;

public class ContainerVulnerabilityResultsDto
{
    [JsonProperty("containerVulnerabilities")]
    public QueryResponseData<ContainerVulnerabilityDto> ContainerVulnerabilities { get; set; }
}

public class ContainerVulnerabilityDto
{
    /// <summary>
    /// Has no JsonProperty attribute; Newtonsoft matches the query's lowercase cve and severity
    /// fields here because its name matching ignores case.
    /// </summary>
    public string Cve { get; set; }

    public string Severity { get; set; }
}

public class QueryResponseData<T>
{
    [JsonProperty("totalCount")]
    public int TotalCount { get; set; }

    [JsonProperty("items")]
    public IEnumerable<T> Items { get; set; }
}
