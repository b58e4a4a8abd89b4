/*
 * Names the lock-file section the parser is in, chosen by header lines.
 */
namespace Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser.DTO;

public enum RubyGemsLockFileStatus
{
    Default,
    Source,
    Dependency,
    BundledWith,
    Platform,
    Ruby
}
