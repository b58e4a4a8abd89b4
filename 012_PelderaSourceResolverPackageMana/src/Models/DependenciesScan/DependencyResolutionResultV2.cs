/*
 * Holds resolved dependencies as a flat list plus a separate tree of paths keyed by node id, and
 * converts from the V1 form in which each dependency lists its own children. The JObject
 * constructor reads each known property case-insensitively and keeps the default for any that is
 * absent. The cast from V1 copies each dependency without its children and seeds the tree with one
 * root path per direct dependency. It then expands that tree downward through the V1 Children
 * lists. GetDependencyPaths returns only the root level of the tree, each root with its subtree
 * serialized to JSON.
 */
using Peldera.Infra;
using Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

public sealed class DependencyResolutionResultV2 : DependencyResolutionResult
{
    public List<ResolvedDependencyV2> Dependencies { get; set; } = [];

    public IDictionary<Guid, DependencyPath> DependenciesPath { get; set; } =
        new Dictionary<Guid, DependencyPath>();

    [JsonConstructor]
    public DependencyResolutionResultV2(IEnumerable<ResolvedDependencyV2>? resolvedDependencies = default,
        IDictionary<Guid, DependencyPath>? dependenciesPath = default)
    {
        // Null arguments keep the empty collections from the property initializers.
        Dependencies = resolvedDependencies?.ToList() ?? Dependencies;
        DependenciesPath = dependenciesPath ?? DependenciesPath;
    }

    public DependencyResolutionResultV2(JObject jObject)
    {
        Ensure.NotNull(nameof(jObject), jObject);

        // Dependency result path
        if (jObject.GetValue(nameof(PackageManagerFile), StringComparison.OrdinalIgnoreCase) is JToken jPM)
        {
            PackageManagerFile = jPM.ToObject<string>();
        }

        // Extension type
        if (jObject.GetValue(nameof(ResolvingModuleType), StringComparison.OrdinalIgnoreCase) is JToken jET)
        {
            ResolvingModuleType = jET.ToObject<ResolvingModuleType>();
        }

        // DependenciesResult
        if (jObject.GetValue(nameof(Dependencies), StringComparison.OrdinalIgnoreCase) is JToken jDependencies)
        {
            Dependencies = jDependencies.ToObject<List<ResolvedDependencyV2>>();
        }

        // DependenciePath
        if (jObject.GetValue(nameof(DependenciesPath), StringComparison.OrdinalIgnoreCase) is JToken jPath)
        {
            DependenciesPath = jPath.ToObject<Dictionary<Guid, DependencyPath>>();
        }

        // Status
        if (jObject.GetValue(nameof(DependencyResolverStatus), StringComparison.OrdinalIgnoreCase) is JToken jStatus)
        {
            DependencyResolverStatus = jStatus.ToObject<DependencyResolverStatus>();
        }

        // Message
        if (jObject.GetValue(nameof(Message), StringComparison.OrdinalIgnoreCase) is JToken jMessage)
        {
            Message = jMessage.ToObject<string>();
        }
    }

    public static explicit operator DependencyResolutionResultV2(DependencyResolutionResultV1 dependencyResolutionResult)
    {
        // V1 Children are not passed on; in this form the structure lives in DependenciesPath
        // instead.
        var dependencies = dependencyResolutionResult.Dependencies.Select(d =>
            new ResolvedDependencyV2(d.Id, d.IsDirect, d.IsDevelopment, d.ResolvingModuleType, d.IsPluginDependency,
                d.IsTestDependency, d.AdditionalData, d.TargetFrameworks, d.PotentialPrivate));

        // Add root dependencies path
        var paths = dependencyResolutionResult.Dependencies.Where(d => d.IsDirect)
            .Select(d => new KeyValuePair<Guid, DependencyPath>(d.Id.NodeId, new DependencyPath())).ToDictionary(
                k => k.Key, d => d.Value);
        var dependenciesPath = new Dictionary<Guid, DependencyPath>();
        dependenciesPath.AddRange(paths);

        // Build dependency path
        BuildDependencyPath(dependencyResolutionResult, paths);

        var result = new DependencyResolutionResultV2(dependencies, dependenciesPath)
        {
            DependencyResolverStatus = dependencyResolutionResult.DependencyResolverStatus,
            PackageManagerFile = dependencyResolutionResult.PackageManagerFile,
            ResolvingModuleType = dependencyResolutionResult.ResolvingModuleType,
            Message = dependencyResolutionResult.Message
        };

        return result;
    }

    private static void BuildDependencyPath(DependencyResolutionResultV1 dependencyResolutionResult,
        Dictionary<Guid, DependencyPath> paths)
    {
        // Each stack entry pairs one tree level with the node ids on the route from a root to that
        // level; a key already among them is skipped, which stops a cycle such as A to B to A from
        // growing the tree forever.
        var stack = new Stack<(Dictionary<Guid, DependencyPath> Level, HashSet<Guid> Ancestors)>();
        stack.Push((paths, new HashSet<Guid>()));

        while (stack.Any())
        {
            var (current, ancestors) = stack.Pop();
            foreach (var (key, value) in current)
            {
                // The whole V1 list is searched for each key, and a key with no matching
                // dependency stays a leaf.
                var dependency = dependencyResolutionResult.Dependencies.FirstOrDefault(a => a.Id.NodeId == key);

                if (dependency is null || ancestors.Contains(key))
                {
                    continue;
                }

                // A child NodeId listed more than once is kept only once.
                var nested = dependency.Children.Select(k => new KeyValuePair<Guid, DependencyPath>(k.NodeId,
                        new DependencyPath()))
                    .DistinctBy(k => k.Key)
                    .ToDictionary(k => k.Key, d => d.Value);

                if (nested.Any())
                {
                    value.Children.AddRange(nested);
                    // Each child level gets its own copy of the ancestor set plus this key, so
                    // sibling branches do not share ancestors; B under A and B under C are both
                    // expanded.
                    stack.Push((nested, new HashSet<Guid>(ancestors) { key }));
                }
            }
        }
    }

    public IEnumerable<DependencyPathDto> GetDependencyPaths()
    {
        // Each root becomes its node id as a string and its whole subtree as a JObject; a null
        // path gives a null JObject.
        return DependenciesPath.Select(p => new DependencyPathDto(p.Key.ToString(), p.Value is not null ? JObject.FromObject(p.Value) : null));
    }
}
