/*
 * Service-wide settings read through configuration attributes. Every member may be absent and
 * falls back to its DefaultValue; ScanResultsApi declares none.
 */
using Peldera.Infra;

namespace Peldera.SourceResolver.Infrastructure.ScanConfiguration
{
    public interface ISourceResolverConfiguration
    {
        /// <summary>
        /// Sandbox timing defaults: 600 for the maximum wait and 5 seconds of delay.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = 600)]
        int SandboxMaximumWaitTime { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = 5)]
        int SandboxDelayTimeInSeconds { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
        bool DisablePackageManagersProxy { get; }

        /// <summary>
        /// Archive extraction settings; the depth defaults to 1.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string ExtractArchives { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = 1)]
        int ExtractDepth { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = 10.0)]
        double Heartbeat { get; }

        [ConfigurationOptions(AllowDefault = true)]
        string ScanResultsApi { get; }

        /// <summary>
        /// Scan results client defaults: a 10-second timeout, 3 retries, and 300 for
        /// ScanResultsPostInChunks.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = 10)]
        int ScanResultsClientTimeoutInSeconds { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = 3)]
        int ScanResultsClientNumberOfRetries { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = 300)]
        int ScanResultsPostInChunks { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = true)]
        bool IsCloud { get; }
    }
}
