/*
 * Declares reading a folder of Ivy report files into a dependency resolution service.
 */
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Ivy.Parser;

public interface IIvyReportFileParser
{
    void ResolveReportFile(IDependencyResolutionService dependencyResolutionService, string ivyReportFilesDir);
}
