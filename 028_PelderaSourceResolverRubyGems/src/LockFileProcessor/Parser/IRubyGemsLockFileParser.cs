/*
 * Parses lock-file text. ProcessFile fills Specs, the gems listed under sources, and Dependencies,
 * the direct dependencies keyed by name.
 */
using Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser.DTO;

namespace Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser;

public interface IRubyGemsLockFileParser
{
    void ProcessFile(string lockfileContents, string lockFilePath);
    IList<GemDependency> Specs { get; }
    IDictionary<string, GemDependency> Dependencies { get; }
}
