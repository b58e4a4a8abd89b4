/*
 * Writes the reports of one scan to disk under a folder resolved from the report path and project
 * name. DownloadReports checks that a report type is configured, creates the folder, then
 * dispatches each requested type: Risk to ExportRiskReport and CycloneDx to ExportSbomReport. Each
 * exporter loops over the requested extensions and downloads one stream per extension from
 * IRiskManagementServiceClient. It writes each stream to a file named by
 * IRiskReportFileSystemHelper. A failure on one extension is logged and the loop moves on, while a
 * None or unlisted type aborts DownloadReports with an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ScaAppClient.FileSystem;
using ScaAppClient.ServiceClients.ReportExporter.Enums;
using ScaAppClient.ServiceClients.ReportExporter.Exceptions;
using ScaAppClient.ServiceClients.RiskReport;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging;

namespace ScaAppClient.ServiceClients.ReportExporter;

public class RiskReportExporterService : IRiskReportExporter
{
    /// <summary>
    /// Static class logger taken from LogManager, not injected like the other dependencies.
    /// </summary>
    private static readonly IExtendedLogger Logger = Peldera.Logging.Logger.LogManager.GetCurrentClassLogger();
    private readonly IRiskManagementServiceClient _riskManagementServiceClient;
    private readonly IRiskReportFileSystemHelper _riskReportFileSystemHelper;

    public RiskReportExporterService(IRiskManagementServiceClient riskManagementServiceClient, IRiskReportFileSystemHelper riskReportFileSystemHelper)
    {
        _riskManagementServiceClient = riskManagementServiceClient;
        _riskReportFileSystemHelper = riskReportFileSystemHelper;
    }

    public async Task DownloadReports(Guid scanId, string projectName, string reportPath, ICollection<ReportType> reportTypes, ICollection<ReportContent> reportContents, ICollection<ReportExtension> reportExtensions)
    {
        // Only a collection holding at most one entry, where that entry is None, is skipped.
        // [None] returns here, while an empty collection passes, creates the folder and exports
        // nothing. [Risk, None] passes, exports Risk, then throws on None.
        if (reportTypes.Count <= 1 && reportTypes.Contains(ReportType.None))
        {
            Logger.Warning("Report type was not configured, reports won't be exported.");
            return;
        }
        
        var outputPath = _riskReportFileSystemHelper.GetPath(reportPath, projectName);
        // The folder is created before any download, so it exists even if every export fails.
        _riskReportFileSystemHelper.CreateFolder(outputPath);
        
        foreach (var reportType in reportTypes)
        {
            switch (reportType)
            {
                case ReportType.Risk:
                    await ExportRiskReport(scanId, outputPath, reportContents, reportExtensions);
                    break;
                case ReportType.CycloneDx:
                    await ExportSbomReport(scanId, outputPath, reportType, reportExtensions);
                    break;
                // None reaches this point only when mixed with other types. It throws like any
                // unlisted value, and reports already exported stay on disk.
                case ReportType.None:
                default:
                    throw new ArgumentOutOfRangeException(nameof(reportType), "Unknown report type");
            }
        }
    }

    /// <summary>
    /// Downloads the software bill of materials report.
    /// </summary>
    /// <param name="scanId">The scan identifier.</param>
    /// <param name="outputPath">The output path where the report will be created.</param>
    /// <param name="reportType">The type of the report.</param>
    /// <param name="reportExtensions">The extensions of the files which will contain the report.</param>
    private async Task ExportSbomReport(Guid scanId, string outputPath, ReportType reportType, IEnumerable<ReportExtension> reportExtensions)
    {
        Logger.Info("Started to export risk reports");
        // Only XML and JSON are exported for this type; any other extension is logged and skipped.
        var validExtensions = new[] { ReportExtension.Xml, ReportExtension.Json };

        foreach (var reportExtension in reportExtensions)
        {
            if (!validExtensions.Contains(reportExtension))
            {
                Logger.Warning($"Extension {reportExtension} not valid for {reportType} Report Type");
                continue;
            }

            try
            {
                Logger.Info($"Exporting {reportExtension} report");
                
                var reportStream = await _riskManagementServiceClient.ExportSbomReportAsync(scanId, reportType, reportExtension);
                var reportName = _riskReportFileSystemHelper.ResolveReportName(scanId, reportType, reportExtension);
                var reportPath = Path.Combine(outputPath, reportName);
                // FileMode.Create overwrites an existing file of the same name, and the file
                // stream is disposed at the end of each iteration.
                await using var fileStream = new FileStream(reportPath, FileMode.Create);
                reportStream.WriteTo(fileStream);
                Logger.Info($"Risk report exported to: {reportPath}");
            }
            catch (ReportExporterException exception)
            {
                Logger.Error(exception.Message, exception);
            }
            catch (Exception exception)
            {
                Logger.Error($"Could not export {reportExtension} report due to: {exception.Message}");
            }
        }

        Logger.Info("Finished to export risk reports");
    }

    /// <summary>
    /// Exports the risk report.
    /// </summary>
    private async Task ExportRiskReport(Guid scanId, string outputPath, ICollection<ReportContent> reportContents, IEnumerable<ReportExtension> reportExtensions)
    {
        Logger.Info("Started to export risk reports");

        // There is no extension filter here, so every requested extension is passed to the service
        // along with the content selection.
        foreach (var reportExtension in reportExtensions)
        {
            try
            {
                Logger.Info($"Exporting {reportExtension} report");

                var reportStream = await _riskManagementServiceClient.ExportRiskReportAsync(scanId, reportContents, reportExtension);
                // The name is resolved with ReportType.Risk fixed, since only Risk dispatches
                // here.
                var reportName = _riskReportFileSystemHelper.ResolveReportName(scanId, ReportType.Risk, reportExtension);
                var reportPath = Path.Combine(outputPath, reportName);
                await using var fileStream = new FileStream(reportPath, FileMode.Create);
                reportStream.WriteTo(fileStream);

                Logger.Info($"Risk report exported to: {reportPath}");
            }
            catch (ReportExporterException exception)
            {
                Logger.Error(exception.Message, exception);
            }
            catch (Exception exception)
            {
                Logger.Error($"Could not export {reportExtension} report due to: {exception.Message}");
            }
        }

        Logger.Info("Finished to export risk reports");
    }
}
