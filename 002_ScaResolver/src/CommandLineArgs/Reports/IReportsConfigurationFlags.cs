/*
 * Declares the flags that choose where exported reports are written and which types, contents and
 * file extensions to export. Every flag has a default, so a run without them exports one Risk
 * report with All content as Json into the "reports" directory.
 */
using CommandLine;
using ScaAppClient.ServiceClients.ReportExporter.Enums;
using System.Collections.Generic;

namespace ScaResolver.CommandLineArgs.Reports;

public interface IReportsConfigurationFlags
{
    [Option("report-path", Required = false, Default = "reports", HelpText = "Path to the exported reports")]
    string ReportPath { get; set; }

    /// <summary>
    /// Values are split on commas and parsed as enum names; for example, "--report-type
    /// Risk,CycloneDx" yields two report types.
    /// </summary>
    [Option("report-type", Required = false, Separator = ',', Default = new[] { ScaAppClient.ServiceClients.ReportExporter.Enums.ReportType.Risk }, HelpText = "Report type to be exported. Available: Risk, CycloneDx")]
    ICollection<ReportType> ReportType { get; set; }

    [Option("report-content", Required = false, Separator = ',', Default = new[] { ScaAppClient.ServiceClients.ReportExporter.Enums.ReportContent.All }, HelpText = "Report content to be exported. Available: All, Packages, Vulnerabilities, Licenses")]
    ICollection<ReportContent> ReportContent { get; set; }

    [Option("report-extension", Required = false, Separator = ',', Default = new[] { ScaAppClient.ServiceClients.ReportExporter.Enums.ReportExtension.Json }, HelpText = "Report extensions to be exported. Available: Json, Xml, Csv, Pdf")]
    ICollection<ReportExtension> ReportExtension { get; set; }
}
