/*
 * File-system steps for saving reports: resolve an output folder, name a report file, and create
 * the folder.
 */
using System;
using ScaAppClient.ServiceClients.ReportExporter.Enums;

namespace ScaAppClient.FileSystem
{
    public interface IRiskReportFileSystemHelper
    {
        string GetPath(string reportPath, string projectName);

        string ResolveReportName(Guid scanId, ReportType reportType, ReportExtension reportExtension);

        void CreateFolder(string outputPath);
    }
}
