/*
 * Builds a gem-server source from parsed lock-file options, reading the name and keeping a version
 * only when it is non-empty, so an empty version leaves Version null. FromLock passes the options
 * through unchanged.
 */
using Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser.DTO;

namespace Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser.BundlerSource;

public sealed class BundlerSourceGem : IBundlerSource
{
    public string Name { get; set; }
    public GemVersion Version { get; set; }

    public BundlerSourceGem(IDictionary<string, IList<string>> options)
    {
        Name = options.GetKeyOrDefault("name");
        var version = options.GetKeyOrDefault("version");
        if (!string.IsNullOrEmpty(version))
        {
            Version = new GemVersion(version);
        }
    }

    public static IBundlerSource FromLock(IDictionary<string, IList<string>> options)
    {
        return new BundlerSourceGem(options);
    }
}
