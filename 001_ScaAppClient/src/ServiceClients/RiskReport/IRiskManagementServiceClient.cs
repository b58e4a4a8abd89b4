/*
 * Reads risk report data and exports reports. Summary, counters and warnings are keyed by risk
 * report id, while status and exports take a scan id. Each export returns the file in a
 * MemoryStream: risk reports are filtered by content sections, SBOM reports are chosen by report
 * type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ScaAppClient.ServiceClients.ReportExporter.Enums;
using ScaAppClient.ServiceClients.RiskReport.DTO;

namespace ScaAppClient.ServiceClients.RiskReport
{
    public interface IRiskManagementServiceClient
    {
        Task<RiskReportSummaryDto> GetRiskReportSummaryAsync(Guid riskReportId);

        Task<ContainerVulnerabilitiesCount> GetContainerVulnerabilitiesCountersAsync(Guid riskReportId);

        Task<IReadOnlyCollection<RiskReportWarningDto>> GetRiskReportWarningsAsync(Guid riskReportId);

        Task<ScanStatusCode> GetScanStatusAsync(Guid scanId);

        Task<MemoryStream> ExportRiskReportAsync(
            Guid scanId,
            ICollection<ReportContent> reportContent,
            ReportExtension reportExtension);

        Task<MemoryStream> ExportSbomReportAsync(
            Guid scanId,
            ReportType reportType,
            ReportExtension reportExtension);
    }
}
