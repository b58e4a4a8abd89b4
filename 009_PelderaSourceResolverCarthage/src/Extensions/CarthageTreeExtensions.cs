/*
 * Finds a resolved dependency by exact, case-sensitive name in a resolution result, returning the
 * first match or null when none exists.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Carthage.Extensions;

public static class CarthageTreeExtensions
{
    public static ResolvedDependency? FindPackageByName(this DependencyResolutionResult result, string name)
    {
        return result.GetDependencies().FirstOrDefault(currentDependency => currentDependency.Id.Name == name);
    }
}
