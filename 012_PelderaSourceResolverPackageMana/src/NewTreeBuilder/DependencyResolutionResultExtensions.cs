/*
 * Gives uniform access to the dependency list of a DependencyResolutionResult, which comes in V2
 * and V1 forms. Each method checks for V2 first and otherwise casts to V1, so a result of any
 * other type makes the cast throw InvalidCastException. Reads return counts or a new list, while
 * the RemoveAllDependencies overloads change the result's own list in place.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

public static class DependencyResolutionResultExtensions
{
    public static int GetDirectDependenciesCount(this DependencyResolutionResult dependencyResolutionResult)
    {
        if (dependencyResolutionResult is DependencyResolutionResultV2 V2Dependency)
        {
            // Counts only entries flagged IsDirect; an empty list gives 0.
            return V2Dependency.Dependencies.Count(x => x.IsDirect);
        }

        var dependency = (DependencyResolutionResultV1) dependencyResolutionResult;
        return dependency.Dependencies.Count(x => x.IsDirect);
    }

    public static int GetDependenciesCount(this DependencyResolutionResult dependencyResolutionResult)
    {
        if (dependencyResolutionResult is DependencyResolutionResultV2 V2Dependency)
        {
            return V2Dependency.Dependencies.Count;
        }

        var dependency = (DependencyResolutionResultV1) dependencyResolutionResult;
        return dependency.Dependencies.Count;
    }

    public static ICollection<ResolvedDependency> GetDependencies(this DependencyResolutionResult dependencyResolutionResult)
    {
        if (dependencyResolutionResult is DependencyResolutionResultV2 V2Dependency)
        {
            // Cast upcasts each element and ToList copies them, so removing items from the
            // returned collection does not change the result.
            return V2Dependency.Dependencies.Cast<ResolvedDependency>().ToList();
        }

        var dependency = (DependencyResolutionResultV1) dependencyResolutionResult;
        return dependency.Dependencies.Cast<ResolvedDependency>().ToList();
    }

    public static void RemoveAllDependencies(this DependencyResolutionResult dependencyResolutionResult, Predicate<ResolvedDependency> match)
    {
        if (dependencyResolutionResult is DependencyResolutionResultV2 V2Dependency)
        {
           // A predicate over the base ResolvedDependency type is accepted for the V2 list because
           // Predicate<T> is contravariant.
           V2Dependency.Dependencies.RemoveAll(match);
           return;
        }

        var dependency = (DependencyResolutionResultV1) dependencyResolutionResult;
        dependency.Dependencies.RemoveAll(match);
    }

    public static void RemoveAllDependencies(this DependencyResolutionResult dependencyResolutionResult)
    {
        if (dependencyResolutionResult is DependencyResolutionResultV2 V2Dependency)
        {
            V2Dependency.Dependencies.Clear();
            return;
        }

        var dependency = (DependencyResolutionResultV1) dependencyResolutionResult;
        dependency.Dependencies.Clear();
    }

    public static ICollection<ResolvedDependencyId> GetChildren(this ResolvedDependency resolvedDependency)
    {
        if (resolvedDependency is ResolvedDependencyV1 resolvedDependencyV1)
        {
            // Returns the dependency's own Children collection, not a copy, so changes made
            // through it affect the dependency.
            return resolvedDependencyV1.Children;
        }

        throw new NotImplementedException();
    }
}
