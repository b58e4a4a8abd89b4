/*
 * Fixed file names this module matches ignoring case, and names of proxy environment variables.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver.CocoaPods;

public static class Constants
{
    public const string ManifestFileName = "Podfile";
    public const string LockFileName = "Podfile.lock";

    public static readonly IEnumerable<string> ProxyEnvVarsNames = ["https_proxy", "all_proxy"];
}
