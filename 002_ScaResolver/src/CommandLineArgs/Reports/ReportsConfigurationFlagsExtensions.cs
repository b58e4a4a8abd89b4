using System.Linq;
using Peldera.Infra;
using ScaAppClient.ServiceClients.ReportExporter.Enums;
using ScaResolver.Configuration;
using ScaResolver.Utils;
namespace ScaResolver.CommandLineArgs.Reports;

public static class ReportsConfigurationFlagsExtensions
{
    /// <summary>
    /// Report flags come only from the command line, while the retry count and wait delay always
    /// come from the settings file.
    /// </summary>
    public static void HandleReportsConfigurationFlags(
        this IReportsConfigurationFlags flags,
        ScaResolverConfiguration configurationsToBePopulated,
        IScaResolverConfiguration configurationFile)
    {
        configurationsToBePopulated.ReportPath = flags.ReportPath; 
        
        var reportTypeToConfigure = flags.ReportType.EmptyIfNull().ToList();
        // A single None is kept; with two or more types, None is dropped and the explicit types win,
        // e.g. [None, Risk] becomes [Risk].
        if (reportTypeToConfigure.Count > 1)
        {
            // None shouldn't come along with other types - throw away None if exists
            if (reportTypeToConfigure.Any(x => x == ReportType.None))
            {
                reportTypeToConfigure.RemoveAll(x => x == ReportType.None);
            }
        }
        configurationsToBePopulated.ReportType = reportTypeToConfigure;
        configurationsToBePopulated.ReportContent = flags.ReportContent.EmptyIfNull().ToList();
        configurationsToBePopulated.ReportExtension = flags.ReportExtension.EmptyIfNull().ToList();
        configurationsToBePopulated.ScanReportMaxRetries = configurationFile.ScanReportMaxRetries;
        configurationsToBePopulated.ScanReportWaitForFinishDelayInSeconds = configurationFile.ScanReportWaitForFinishDelayInSeconds;
    }
}
