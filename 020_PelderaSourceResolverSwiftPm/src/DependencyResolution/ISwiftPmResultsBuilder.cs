/*
 * Builds a DependencyResolutionResult for a SwiftPM manifest in each outcome: not to be resolved,
 * failed, SwiftPM unavailable, parsed from command output, or parsed from a lock file under a base
 * directory.
 */
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.SwiftPm.DependencyResolution;

public interface ISwiftPmResultsBuilder
{
    DependencyResolutionResult GetShouldNotBeResolvedResult(string manifestFileRelativePath);
    DependencyResolutionResult GetFailedResult(string manifestFileRelativePath, string errorMessage);
    DependencyResolutionResult GetSwiftPmNotAvailableResult(string manifestFileRelativePath, string errorMessage);
    DependencyResolutionResult GetResolutionResults(string manifestFileRelativePath, string commandOutput);
    DependencyResolutionResult GetPackageResolvedResults(string baseDirectory, string manifestFileRelativePath);
}
