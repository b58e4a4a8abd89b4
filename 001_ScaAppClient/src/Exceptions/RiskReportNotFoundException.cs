/*
 * Reports that no risk report exists for a scan, naming its id.
 */
using System;

namespace ScaAppClient.Exceptions
{
    public sealed class RiskReportNotFoundException : ScaAppClientException
    {
        public RiskReportNotFoundException(Guid scanId) : base($"A risk report was not found for scan {scanId}")
        {
        }
    }
}
