/*
 * Holds a flat list of resolved dependencies in which each entry lists its own child ids, and
 * converts from the path-tree form in DependencyResolutionResultV2. It can be built through the
 * JSON constructor or from a JObject; the JObject path reads each known property by
 * case-insensitive name and leaves any absent one at its default. The explicit cast from V2 first
 * turns every V2 dependency into a V1 dependency keyed by node id. It then walks the V2 path tree
 * to fill each one's Children, and finally copies the status, file, module type and message.
 */
using Peldera.Infra;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

public sealed class DependencyResolutionResultV1 : DependencyResolutionResult
{
    public List<ResolvedDependencyV1> Dependencies { get; } = [];

    [JsonConstructor]
    public DependencyResolutionResultV1(IEnumerable<ResolvedDependencyV1>? resolvedDependencies = default)
    {
        // A null argument keeps the empty list from the property initializer, so this constructor
        // never leaves Dependencies null.
        Dependencies = resolvedDependencies?.ToList() ?? Dependencies;
    }

    internal DependencyResolutionResultV1(JObject jObject)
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
            Dependencies = jDependencies.ToObject<List<ResolvedDependencyV1>>();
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

    public static explicit operator DependencyResolutionResultV1(DependencyResolutionResultV2 dependencyResolutionResult)
    {
        // Keying by NodeId lets BuildDependencyTree find a dependency from a path key;
        // ToDictionary throws if two V2 dependencies share a NodeId.
        var dependencies = dependencyResolutionResult.Dependencies
            .Select(d => new KeyValuePair<Guid, ResolvedDependencyV1>(d.Id.NodeId,
                new ResolvedDependencyV1(d.Id, d.IsDirect, d.IsDevelopment, d.ResolvingModuleType,
                    d.IsPluginDependency, d.IsTestDependency, d.AdditionalData, d.TargetFrameworks,
                    d.PotentialPrivate))).ToDictionary(k => k.Key, v => v.Value);

        // Children are filled in place on the dictionary's values, so the list passed to the
        // constructor below already carries them.
        BuildDependencyTree(dependencyResolutionResult, dependencies);

        var result = new DependencyResolutionResultV1(dependencies.Values)
        {
            DependencyResolverStatus = dependencyResolutionResult.DependencyResolverStatus,
            PackageManagerFile = dependencyResolutionResult.PackageManagerFile,
            ResolvingModuleType = dependencyResolutionResult.ResolvingModuleType,
            Message = dependencyResolutionResult.Message
        };

        return result;
    }

    private static void BuildDependencyTree(DependencyResolutionResultV2 dependencyResolutionResult,
        IDictionary<Guid, ResolvedDependencyV1> resolvedDependencies)
    {
        // Walks the path tree with an explicit stack rather than recursion; each popped dictionary
        // is one level, and each key in it is the node id of a dependency whose Children receive
        // the node ids found under that path.
        var stack = new Stack<IDictionary<Guid, DependencyPath>>();
        stack.Push(dependencyResolutionResult.DependenciesPath);

        while (stack.Any())
        {
            var current = stack.Pop();
            foreach (var (id, path) in current)
            {
                // For example, if path A has children B and C, the dependencies with node ids B
                // and C are added to A's Children as new id objects; a path key with no matching
                // dependency makes the indexer below throw KeyNotFoundException.
                var children = resolvedDependencies.Where(d => path.Children.ContainsKey(d.Value.Id.NodeId))
                    .Select(c => new ResolvedDependencyId(c.Value.Id.NodeId, c.Value.Id.Name, c.Value.Id.Version));
                resolvedDependencies[id].Children.AddRange(children);

                if (path.Children.Any())
                {
                    stack.Push(path.Children);
                }
            }
        }
    }
}
