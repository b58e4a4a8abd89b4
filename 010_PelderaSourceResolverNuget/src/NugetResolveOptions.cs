/*
 * Resolve options for NugetDependencyResolver that also carry an optional nuget.config path. Two
 * instances are equal when the config path value, dependency type and resolver name all match, and
 * the hash combines the same three.
 */
using Peldera.Infra;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Nuget;

public sealed class NugetResolveOptions(Maybe<string> nugetConfigFullPath): ResolveOptions(DependencyType.NUGET,"NugetDependencyResolver")
{
    public Maybe<string> NugetConfigFullPath { get; } = nugetConfigFullPath;

    public override bool Equals(object obj)
    {
        if (obj is not NugetResolveOptions other)
            return false;

        return NugetConfigFullPath.Value.Equals(other.NugetConfigFullPath.Value)
               && DependencyType.Equals(other.DependencyType)
               && DependencyResolver.Equals(other.DependencyResolver);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(NugetConfigFullPath, DependencyResolver, DependencyType);
    }
}
