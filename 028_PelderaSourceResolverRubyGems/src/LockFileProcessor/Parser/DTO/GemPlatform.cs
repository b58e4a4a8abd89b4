/*
 * Empty marker; the parser adds one per platform line and records nothing else.
 */
namespace Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser.DTO;

public sealed class GemPlatform
{
}
