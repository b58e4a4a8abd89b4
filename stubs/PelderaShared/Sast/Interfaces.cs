/*
 * Stand-in for the maker's SAST correlation client library (Peldera.SastCorrelationInfra.Interfaces),
 * which can't be had here. Only the members the resolver uses, plus what the stand-in client needs.
 */
using System.Net;
using Peldera.SastCorrelationInfra.Model;

namespace Peldera.SastCorrelationInfra.Interfaces;

/// <summary>Fetches the SAST results of a project; the result is a JSON text, empty on any failure.</summary>
public interface ISastProxyProvider
{
    Task<string> RunSastProxyScanAsync(SastProxyScanRequest request);
}

/// <summary>Talks to the SAST server: logs in, finds the project, fetches its latest results.</summary>
public interface ISastServerProvider
{
    Task<string> GetLatestResultsAsync(SastServerSettings settings, ISastClientConfiguration configuration, CancellationToken cancellationToken);
}

/// <summary>Gives HTTP clients going through the given proxy (none when null).</summary>
public interface IClientsProvider
{
    HttpClient GetHttpClient(WebProxy proxy);
}

public interface ISastClientConfiguration
{
    string SastProxyHost { get; }
    int GetStatusAndResultsRetries { get; }
    int StatusCheckIntervalInSeconds { get; }
    string SastProxyApiVersion { get; }
    int ScanTimeoutInMinutes { get; }
    int ParallelScans { get; }
    int Retries { get; }
    int OldResultsThresholdMinutes { get; }
    int EngineResultsSendTimeOut { get; }
    int EngineResultsReceiveTimeOut { get; }
    bool UseSastEngineDiscovery { get; }
    int StartScanTimeoutSeconds { get; }
    ISastEnvironmentVariableNames SastEnvironmentVariableNames { get; }
    string SastUnSupportedLanguagesString { get; }
}

public interface ISastEnvironmentVariableNames
{
    string SastServerUrlKeyName { get; }
    string SastServerUserKeyName { get; }
    string SastProjectIdKeyName { get; }
    string SastProjectNameKeyName { get; }
    string SastCredentialsTypeKeyName { get; }
    string SastCredentialsValueKeyName { get; }
}
