/*
 * Builds a plugin source from parsed lock-file options, reading the "name" option and, if a
 * "version" option exists, wrapping it as a GemVersion. FromLock moves the "remote" value under
 * the "uri" key before calling the constructor.
 */
using Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser.DTO;

namespace Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser.BundlerSource;

public sealed class BundlerPlugin : IBundlerSource
{
    public string Name { get; set; }
    public GemVersion Version { get; set; }
    public BundlerPlugin(IDictionary<string, IList<string>> options)
    {
        Name = options.GetKeyOrDefault("name");
        var version = options.GetKeyOrDefault("version");
        if (version != null)
        {
            Version = new GemVersion(version);
        }
    }

    public static IBundlerSource FromLock(IDictionary<string, IList<string>> options)
    {
        var opts = options.RemoveKey("remote", out var remote);
        opts["uri"] = remote;
        return new BundlerPlugin(opts);
    }
}
