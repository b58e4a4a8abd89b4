/*
 * Represents one gem entry from a lock file: its name, version, optional source, and a list of
 * child gems filled in by the parser. Identifier turns a null name into an empty string for
 * sorting and duplicate checks.
 */
using Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser.BundlerSource;

namespace Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser.DTO;

public sealed class GemDependency
{
    public IBundlerSource Source { get; internal set; }
    public string Name { get; }
    public GemVersion Version { get; }
    public string Identifier => Name ?? "";
    public readonly IList<GemDependency> Dependencies;

    public GemDependency(string name, GemVersion version, IBundlerSource source = null)
    {
        Dependencies = new List<GemDependency>();
        Name = name;
        Version = version;
        Source = source;
    }
}
