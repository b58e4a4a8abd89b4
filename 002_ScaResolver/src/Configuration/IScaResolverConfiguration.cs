/*
 * Adds settings that are read only from the configuration file, such as log and timing limits,
 * result age, timeouts, manifest patterns and a writable error text, to the multi-source settings.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ScaResolver.Configuration;

public interface IScaResolverConfiguration : IMultiSourceConfiguration
{
    [DefaultValue("logs")]
    string LogsDirectory { get; }

    [DefaultValue(5)]
    int ScanReportWaitForFinishDelayInSeconds { get; }

    /// <summary>
    /// With int.MaxValue as the default, retries are effectively unbounded unless the file sets a
    /// lower limit.
    /// </summary>
    [DefaultValue(int.MaxValue)]
    int ScanReportMaxRetries { get; }

    /// <summary>
    /// 20160 minutes is 14 days: 20160 / 60 = 336 hours, and 336 / 24 = 14.
    /// </summary>
    [DefaultValue(20160)]
    int OldResultsThresholdMinutes { get; }

    [DefaultValue(false)]
    bool BypassExitCode { get; }

    [DefaultValue(2)]
    int EngineResultsSendTimeOutMinutes { get; }

    [DefaultValue(15)]
    int EngineResultsReceiveTimeOutMinutes { get; }

    [DefaultValue(false)]
    bool ShouldUseNewTreeStructure { get; }

    [DefaultValue(null)]
    string? PipDepTreeVersion { get; }

    [DefaultValue(null)]
    string? GraphvizVersion { get; }

    [DefaultValue(false)]
    bool BreakOnManifestFailure { get; }

    [DefaultValue(null)]
    IDictionary<string, ICollection<string>> AdditionalManifestPatterns { get; }

    [DefaultValue(null)]
    string Errors { set; get; }

    [DefaultValue(false)]
    public bool DisableParameterSanitization { get; }
}
