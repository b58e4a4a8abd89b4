/*
 * Shared names for the Ivy resolver: the manifest and build file names, the report output folder,
 * the Ant target that writes reports, and the proxy environment variable.
 */
namespace Peldera.SourceResolver.Ivy;

public static class Constants
{
    public const string ManifestFileName = "ivy.xml";
    public const string BuildFileName = "build.xml";
    public const string IvyReportFilesDir = "ivyReports";

    // MANDATORY!!! https://ant.apache.org/ivy/history/2.5.1/reports/ivyreport.html
    public const string ReportGenerationTargetName = "generateIvyReportsForDependencyScan";

    public const string ProxyEnvVarName = "ANT_OPTS";
}
