/*
 * Holds the outcome of one analysis run. AnalyzeRiskAsync fills ScanId, ScanStatusCode and
 * RiskReportId, and the other properties are set afterwards by callers.
 */
using System;
using System.Collections.Generic;
using ScaAppClient.ServiceClients.PolicyManagement.DTO;
using ScaAppClient.ServiceClients.RiskReport.DTO;

namespace ScaAppClient
{
    public sealed class ScaAppResult
    {
        /// <summary>
        /// Guid.Empty unless the scan ended as Done.
        /// </summary>
        public Guid RiskReportId { get; set; }
        public Guid ScanId { get; set; }
        public ScanStatusCode ScanStatusCode { get; set; }
        public string RiskReportUrl { get; set; }
        public IReadOnlyCollection<RiskReportWarningDto> RiskReportWarnings { get; set; }
        public RiskReportSummaryDto RiskReportSummary { get; set; }
        public IReadOnlyCollection<PolicyDto> PolicyEvaluation { get; set; }
    }
}
