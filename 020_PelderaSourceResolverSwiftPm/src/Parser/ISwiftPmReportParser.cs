/*
 * Fills a dependency resolution service from SwiftPM text: ResolveReport takes command output and
 * ResolveReportLockFile takes lock file content.
 */
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.SwiftPm.Parser;

public interface ISwiftPmReportParser
{
    void ResolveReport(string swiftReport, IDependencyResolutionService dependencyResolutionService);
    void ResolveReportLockFile(string swiftReport, IDependencyResolutionService dependencyResolutionService);
}
