/*
 * Decides whether a risk report summary crosses the configured severity threshold by checking
 * high, then medium, then low counts; a null summary counts as not exceeded.
 */
using ScaAppClient.ServiceClients.RiskReport.DTO;

namespace ScaResolver;

public static class ScanRiskCalculator
{
    public static bool IsThresholdExceeded(RiskReportSummaryDto riskReportSummary,
        SeverityThreshold severityThreshold)
    {
        if (riskReportSummary is null)
        {
            return false;
        }

        // Each level trips the check when it has findings and the threshold's value is at most
        // that level's value.
        var high = riskReportSummary.HighVulnerabilityCount > 0 &&
                   severityThreshold <= SeverityThreshold.High;
        if (high)
        {
            return true;
        }

        var medium = riskReportSummary.MediumVulnerabilityCount > 0 &&
                     severityThreshold <= SeverityThreshold.Medium;
        if (medium)
        {
            return true;
        }

        return riskReportSummary.LowVulnerabilityCount > 0 && severityThreshold <= SeverityThreshold.Low;
    }
}
