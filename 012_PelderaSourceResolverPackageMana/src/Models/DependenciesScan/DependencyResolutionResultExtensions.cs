/*
 * Flattens a dependency resolution result into DependencyDto rows, one path per result version,
 * each row carrying the result's PackageManagerFile. V1 results are deduplicated by name, version
 * and node id, and keep their children as a JSON array. V2 results map one row per dependency
 * without grouping and leave Children null. Both paths return lazy queries, so each enumeration
 * runs the mapping again.
 */
using System.Collections.Generic;
using System.Linq;
using Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Newtonsoft.Json.Linq;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

public static class DependencyResolutionResultExtensions
{
    /// <summary>
    /// Wraps one result in a one-element array for APIs that take a sequence.
    /// </summary>
    public static IEnumerable<DependencyResolutionResult> ToArray(this DependencyResolutionResult source) => new[] { source };

    /// <summary>
    /// Any other subclass yields an empty list instead of throwing.
    /// </summary>
    public static IEnumerable<DependencyDto> Map(this DependencyResolutionResult source) => source switch
    {
        DependencyResolutionResultV1 v1 => v1.Map(),
        DependencyResolutionResultV2 v2 => v2.Map(),
        _ => new List<DependencyDto>()
    };

    private static IEnumerable<DependencyDto> Map(this DependencyResolutionResultV1 source)
    {
        // Returns early with an empty list when there are no dependencies.
        if (!source.Dependencies.Any())
            return new List<DependencyDto>();

        return source
            .Dependencies
            .GroupBy(v => (v.Id.Name, v.Id.Version, v.Id.NodeId))
            .Select(v =>
            {
                ResolvedDependencyV1 resolvedDependencyV1 = v.First();
                return new DependencyDto(resolvedDependencyV1.Id.Name, resolvedDependencyV1.Id.Version,
                    resolvedDependencyV1.Id.NodeId.ToString(),
                    resolvedDependencyV1.IsDevelopment, resolvedDependencyV1.IsDirect,
                    resolvedDependencyV1.IsPluginDependency, resolvedDependencyV1.IsTestDependency,
                    resolvedDependencyV1.PotentialPrivate, resolvedDependencyV1.IsNpmVerified,
                    resolvedDependencyV1.ResolvingModuleType.ToString(),
                    resolvedDependencyV1.AdditionalData != null
                        ? JObject.FromObject(resolvedDependencyV1.AdditionalData)
                        : null,
                    resolvedDependencyV1.Children != null ? JArray.FromObject(resolvedDependencyV1.Children) : null,
                    source.PackageManagerFile);
            });
    }

    private static IEnumerable<DependencyDto> Map(this DependencyResolutionResultV2 source)
    {
        return source
            .Dependencies
            .Select(v => new DependencyDto(v.Id.Name, v.Id.Version, v.Id.NodeId.ToString(),
                v.IsDevelopment, v.IsDirect, v.IsPluginDependency, v.PotentialPrivate, v.IsTestDependency,
                v.IsNpmVerified,
                v.ResolvingModuleType.ToString(),
                v.AdditionalData != null ? JObject.FromObject(v.AdditionalData) : null,
                source.PackageManagerFile));
    }
}
