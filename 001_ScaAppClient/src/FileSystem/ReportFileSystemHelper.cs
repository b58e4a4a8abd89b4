/*
 * Works out where report files go and what they are called. A relative path is anchored at the
 * running executable's directory and given a per-project subfolder. A file name combines the
 * report type, the scan id and an extension.
 */
using System;
using System.Diagnostics;
using System.IO;
using ScaAppClient.ServiceClients.ReportExporter.Enums;

namespace ScaAppClient.FileSystem
{
    public class ReportFileSystemHelper : IRiskReportFileSystemHelper
    {
        /// <summary>
        /// A fully qualified path is returned as given, with no project folder added. A relative
        /// "reports" becomes "&lt;exe dir&gt;/reports/&lt;projectName&gt;".
        /// </summary>
        public string GetPath(string path, string projectName)
        {
            if (Path.IsPathFullyQualified(path))
            {
                return path;
            }

            // If MainModule or its file name is null, the combination starts from an empty string.
            // The result then stays relative to the working directory.
            var executingPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName);
            return Path.Combine(executingPath ?? string.Empty, path, projectName);
        }

        public string ResolveReportName(Guid scanId, ReportType reportType, ReportExtension reportExtension)
        {
            // Risk, a scan id and Json give "SCA_RiskReport_<scanId>.json".
            return $"SCA_{reportType}Report_{scanId}.{ResolveExtension(reportExtension)}";
        }

        public void CreateFolder(string outputPath)
        {
            // A null path is ignored, and an existing folder is left untouched.
            if (outputPath != null && !Directory.Exists(outputPath))
            {
                Directory.CreateDirectory(outputPath);
            }
        }

        private static string ResolveExtension(ReportExtension extension)
        {
            // Csv yields "zip". Any value outside the four members throws
            // ArgumentOutOfRangeException.
            return extension switch
            {
                ReportExtension.Json => "json",
                ReportExtension.Xml => "xml",
                ReportExtension.Csv => "zip",
                ReportExtension.Pdf => "pdf",
                _ => throw new ArgumentOutOfRangeException(nameof(extension), extension, "Unknown report extension"),
            };
        }
    }
}
