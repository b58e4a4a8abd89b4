/*
 * The V1 form of a resolved dependency, which keeps its direct children's ids inside itself. The
 * constructors differ in how the id is built: from a given id, from name and version with a fresh
 * random node id, or from a given node id with the plugin and test flags false. AddChild skips an
 * id that is already present, but the constructors add children without that check. Equality also
 * compares children and target frameworks, regardless of their order.
 */
using Newtonsoft.Json;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

public sealed class ResolvedDependencyV1 : ResolvedDependency
{
    public List<ResolvedDependencyId> Children { get; set; } = new();

    [JsonConstructor]
    public ResolvedDependencyV1(ResolvedDependencyId id, bool isDirect, bool isDevelopment,
        ResolvingModuleType resolvingModuleType, bool isPluginDependency, bool isTestDependency,
        ResolvedDependencyAdditionalData? additionalData = default,
        IEnumerable<string>? targetFrameworks = default,
        bool potentialPrivate = false, bool isNpmVerified = false) : base(id,
        isDirect, isDevelopment,
        resolvingModuleType,
        isPluginDependency, isTestDependency, additionalData, targetFrameworks, potentialPrivate, isNpmVerified)
    {
    }

    /// <summary>
    /// The id comes from ResolvedDependencyId(name, version), which draws a new random node id, so
    /// two dependencies built this way never share a node id.
    /// </summary>
    public ResolvedDependencyV1(string name, string version, bool isDirect, bool isDevelopment,
        ResolvingModuleType
            resolvingModuleType, bool isPluginDependency, bool isTestDependency,
        ResolvedDependencyAdditionalData? additionalData = default,
        IEnumerable<ResolvedDependencyId>? children = default,
        IEnumerable<string>? targetFrameworks = default,
        bool potentialPrivate = false, bool isNpmVerified = false) : this(
        new ResolvedDependencyId(name, version), isDirect, isDevelopment,
        resolvingModuleType,
        isPluginDependency, isTestDependency, additionalData, targetFrameworks, potentialPrivate, isNpmVerified)
    {
        if (children is not null)
        {
            Children.AddRange(children);
        }
    }

    /// <summary>
    /// Plugin and test flags are passed as default, that is false, since this overload takes no
    /// such parameters.
    /// </summary>
    public ResolvedDependencyV1(Guid nodeId, string name, string version, bool isDirect, bool isDevelopment,
        ResolvingModuleType resolvingModuleType, ResolvedDependencyAdditionalData? additionalData = default,
        IEnumerable<ResolvedDependencyId>? children = default,
        IEnumerable<string>? targetFrameworks = default,
        bool potentialPrivate = false, bool isNpmVerified = false) : this(
        new ResolvedDependencyId(nodeId, name, version), isDirect, isDevelopment,
        resolvingModuleType,
        default, default, additionalData, targetFrameworks, potentialPrivate, isNpmVerified)
    {
        if (children is not null)
        {
            Children.AddRange(children);
        }
    }

    public void AddChild(ResolvedDependencyId resolvedDependencyId)
    {
        // Contains uses ResolvedDependencyId equality, so a child counts as already present only
        // when name, version and node id all match.
        if (Children.Contains(resolvedDependencyId))
        {
            return;
        }

        Children.Add(resolvedDependencyId);
    }

    public override bool Equals(object? obj)
    {
        if (obj is not ResolvedDependencyV1 other)
        {
            return false;
        }

        // Children are compared by count and membership, so order does not matter; [A, B] equals
        // [B, A].
        return Id.Equals(other.Id) && Children.Count.Equals(other.Children.Count) &&
               Children.TrueForAll(i => other.Children.Contains(i)) &&
               TargetFrameworks.Count.Equals(other.TargetFrameworks.Count) &&
               TargetFrameworks.SetEquals(other.TargetFrameworks);
    }

    public override int GetHashCode()
    {
        // The hash uses only Id and the child count, both of which Equals also requires to match.
        return Id.GetHashCode() ^ Children.Count;
    }

    public override string ToString()
    {
        return Id.ToString();
    }
}
