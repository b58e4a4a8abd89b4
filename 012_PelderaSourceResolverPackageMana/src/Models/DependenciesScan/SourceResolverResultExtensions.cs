/*
 * Counts distinct packages across all layers of a container scan, treating equal name and version
 * as one package even across layers or with different types.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.ContainerScan;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

public static class SourceResolverResultExtensions
{
    public static int CountContainerPackages(this ContainerResolutionResult containerResolutionResult)
    {
        var uniquePackages = new List<string>();

        foreach (var layer in containerResolutionResult.Layers.Values)
        {
            foreach (var package in layer.Packages)
            {
                // Identity is name@version, so the same package in three layers counts once;
                // List.Contains makes each check linear in the number seen so far.
                var packageIdentity = $"{package.Name}@{package.Version}";
                if (uniquePackages.Contains(packageIdentity))
                {
                    continue;
                }

                uniquePackages.Add(packageIdentity);
            }
        }

        return uniquePackages.Count;
    }
}
