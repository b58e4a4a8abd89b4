/*
 * Resolves the dependencies of a given file into a resolution service and reports whether the tool
 * is installed.
 */
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Cpan.Services;

public interface ICpanService
{
    Task ResolveDependencies(IDependencyResolutionService dependencyResolutionService, string fullFilePath);
    Task<bool> IsInstalled();
}
