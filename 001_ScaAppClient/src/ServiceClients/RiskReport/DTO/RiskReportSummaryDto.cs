/*
 * Summary of one risk report from the risk-management service. It holds package vulnerability
 * counts by severity, total and direct package counts, the creation time, and separate container
 * vulnerability counts, which include an unknown-severity count.
 */
using System;

namespace ScaAppClient.ServiceClients.RiskReport.DTO;

public sealed class RiskReportSummaryDto
{
    public string RiskReportId { get; set; }

    public int HighVulnerabilityCount { get; set; }

    public int MediumVulnerabilityCount { get; set; }

    public int LowVulnerabilityCount { get; set; }

    public int TotalPackages { get; set; }

    public int DirectPackages { get; set; }

    public DateTime CreatedOn { get; set; }

    public int HighContainersVulnerabilityCount { get; set; }

    public int MediumContainersVulnerabilityCount { get; set; }

    public int LowContainersVulnerabilityCount { get; set; }

    public int UnknownContainersVulnerabilityCount { get; set; }
}
