/*
 * Tallies of container vulnerabilities per severity, with an unknown count for any severity other
 * than High, Medium or Low.
 */
namespace ScaAppClient.ServiceClients.RiskReport.DTO;

public class ContainerVulnerabilitiesCount
{
    public int HighVulnerabilityCount { get; set; }

    public int MediumVulnerabilityCount { get; set; }

    public int LowVulnerabilityCount { get; set; }

    public int UnknownVulnerabilityCount { get; set; }
}
