/*
 * Wraps a version or requirement string exactly as given, without parsing it.
 */
namespace Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser.DTO;

public sealed class GemVersion
{
    public string Version { get; }
    public GemVersion(string version)
    {
        Version = version;
    }
}
