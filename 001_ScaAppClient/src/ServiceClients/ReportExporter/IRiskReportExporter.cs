/*
 * Downloads a scan's reports into a project's output path. The reports are chosen by collections
 * of report types, content selections and file formats.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ScaAppClient.ServiceClients.ReportExporter.Enums;

namespace ScaAppClient.ServiceClients.ReportExporter
{
    public interface IRiskReportExporter
    {
        Task DownloadReports(
            Guid scanId,
            string projectName,
            string reportPath,
            ICollection<ReportType> reportTypes,
            ICollection<ReportContent> reportContents,
            ICollection<ReportExtension> reportExtensions);
    }
}
