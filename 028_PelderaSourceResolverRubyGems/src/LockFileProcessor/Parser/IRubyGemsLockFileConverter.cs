/*
 * Declares the step that moves a parser's results into a dependency resolution service, with a
 * development flag.
 */
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser;

public interface IRubyGemsLockFileConverter
{
    void FillDependencies(IRubyGemsLockFileParser parser, IDependencyResolutionService resolutionService, bool isDevelopment);
}
