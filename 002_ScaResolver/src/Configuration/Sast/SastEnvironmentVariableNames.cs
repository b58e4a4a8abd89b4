/*
 * Supplies the constant key names that the SAST correlation interface uses for the server URL,
 * user, project, and credential type and value.
 */
using Peldera.SastCorrelationInfra.Interfaces;

namespace ScaResolver.Configuration.Sast;

public sealed class SastEnvironmentVariableNames : ISastEnvironmentVariableNames
{
    public string SastServerUrlKeyName => "surl";
    public string SastServerUserKeyName => "susr";
    public string SastProjectIdKeyName => "sproject";
    public string SastProjectNameKeyName => string.Empty;
    public string SastCredentialsTypeKeyName => "scredstype";
    public string SastCredentialsValueKeyName => "scredsval";
}
