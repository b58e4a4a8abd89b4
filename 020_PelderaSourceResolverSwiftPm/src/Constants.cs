namespace Peldera.SourceResolver.SwiftPm;

public static class Constants
{
    /// <summary>
    /// Name of Swift manifest file
    /// </summary>
    public const string ManifestFileName = "Package.swift";

    /// <summary>
    /// Name of the lock file that records resolved package versions.
    /// </summary>
    public const string ResolvedManifestFileName = "Package.resolved";

    /// <summary>
    /// Name of proxy environment variable
    /// </summary>
    public const string ProxyEnvVarName = "https_proxy";
}
