/*
 * Returns a possibly null dependency resolution result for a manifest's relative path.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.SwiftPm.DependencyResolution;

public interface ISwiftPmFallbackSystem
{
    Task<DependencyResolutionResult?> GetResolutionResults(string relativeFilePath);
}
