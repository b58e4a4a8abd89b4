/*
 * Defines the shape shared by the lock-file source kinds: a name and a version that dependency
 * parsing may overwrite.
 */
using Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser.DTO;

namespace Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser.BundlerSource;

public interface IBundlerSource
{
    string Name { get; set; }
    GemVersion Version { get; set; }
}
