/*
 * Declares the step that feeds the lock file at a given path into a dependency resolution service,
 * with a development flag.
 */
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.RubyGems.LockFileProcessor;

public interface IRubyGemsLockFileProcessor
{
    void ProcessLockFile(IDependencyResolutionService resolutionService, string lockFilePath, bool isDevelopment);
}
