/*
 * Immutable pair of dependency type and resolver name; neither value is checked on construction.
 */
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.PackageManagersDomain.Models;

public class ResolveOptions
{
    public ResolveOptions(DependencyType dependencyType, string dependencyResolver)
    {
        DependencyType = dependencyType;
        DependencyResolver = dependencyResolver;
    }

    public string DependencyResolver { get; }

    public DependencyType DependencyType { get; }
}
