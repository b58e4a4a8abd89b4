/*
 * Defines the file names and scan patterns for container scanning; each pattern property builds a
 * new ScanFilePattern on every read.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Docker;

public static class Constants
{
    public const string ContainerFileName = "Dockerfile";

    public const string EnvFileName = ".env";

    public const string EnvBuildArgumentsConfigurationFileName = ".env_cxsca-container-build-args";

    public static ScanFilePattern ContainerScanFilePattern => new("Dockerfile*");

    /// <summary>
    /// Both build-argument file names go into one pattern as a single comma-joined string.
    /// </summary>
    public static ScanFilePattern BuildArgumentConfigurationFilePattern => new($"{EnvBuildArgumentsConfigurationFileName},{EnvFileName}");
}
