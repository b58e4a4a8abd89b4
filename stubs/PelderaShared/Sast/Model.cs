/*
 * Stand-in for the maker's SAST correlation client library (Peldera.SastCorrelationInfra.Model),
 * which can't be had here: the request the resolver builds for a SAST results fetch.
 */
using System.Net;

namespace Peldera.SastCorrelationInfra.Model;

public sealed class SastProxyScanRequest
{
    public SastProxyScanRequest(SastServerSettings serverSettings)
    {
        ServerSettings = serverSettings;
    }

    public SastServerSettings ServerSettings { get; }
}

public sealed class SastServerSettings
{
    public SastServerSettings(string server, string user, SastServerAuthenticationDetails authenticationDetails,
        string scanPath, string projectId, string projectName, WebProxy proxy)
    {
        Server = server;
        User = user;
        AuthenticationDetails = authenticationDetails;
        ScanPath = scanPath;
        ProjectId = projectId;
        ProjectName = projectName;
        Proxy = proxy;
    }

    public string Server { get; }
    public string User { get; }
    public SastServerAuthenticationDetails AuthenticationDetails { get; }
    public string ScanPath { get; }
    public string ProjectId { get; }
    public string ProjectName { get; }
    public WebProxy Proxy { get; }
}

/// <summary>Credentials of a kind (e.g. "password") and their value.</summary>
public sealed class SastServerAuthenticationDetails
{
    public SastServerAuthenticationDetails(string type, string value)
    {
        Type = type;
        Value = value;
    }

    public string Type { get; }
    public string Value { get; }
}
