/*
 * Supplies the SAST client settings. The connection, polling and retry values are fixed constants.
 * The result threshold and the engine timeouts are settable and carry ConfigurationOptions with
 * AllowDefault.
 */
using Peldera.Infra;
using Peldera.SastCorrelationInfra.Interfaces;

namespace ScaResolver.Configuration.Sast;

public sealed class SastClientConfiguration : ISastClientConfiguration
{
    /// <summary>
    /// These expression-bodied values always return the same constant, and no configuration input
    /// can change them.
    /// </summary>
    public string SastProxyHost => "http://nohost";
    public int GetStatusAndResultsRetries => 3;
    public int StatusCheckIntervalInSeconds => 1;
    public string SastProxyApiVersion => "v1";
    public int ScanTimeoutInMinutes => 2;
    public int ParallelScans => 1;
    public int Retries => 1;
    
    [ConfigurationOptions(AllowDefault = true)]
    public int OldResultsThresholdMinutes { get; init; }
    
    [ConfigurationOptions(AllowDefault = true)]
    public int EngineResultsSendTimeOut { get; set; }
    [ConfigurationOptions(AllowDefault = true)]
    public int EngineResultsReceiveTimeOut { get; set; }
    public bool UseSastEngineDiscovery { get; set; }
    public int StartScanTimeoutSeconds { get; set; }
    [ConfigurationOptions(AllowDefault = true)]
    public ISastEnvironmentVariableNames SastEnvironmentVariableNames { get; } = new SastEnvironmentVariableNames();
    /// <summary>
    /// The default list of unsupported languages is the single string "JavaScript", and the
    /// property can be reassigned.
    /// </summary>
    public string SastUnSupportedLanguagesString { get; set; } = "JavaScript";

}
