/*
 * Go manifest and lock file names, and the environment variable name used to hand a proxy to Go
 * commands.
 */
using JetBrains.Annotations;

namespace Peldera.SourceResolver.GoModules;

[PublicAPI]
public static class Constants
{
    public const string ManifestFileName = "go.mod";
    public const string LockFileName = "go.sum";
    public const string ProxyEnvVarName = "https_proxy";
}
