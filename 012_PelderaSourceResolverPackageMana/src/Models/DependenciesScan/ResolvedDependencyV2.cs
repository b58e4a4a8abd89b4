/*
 * The V2 form of a resolved dependency; its Children list is marked JsonIgnore, so it is neither
 * written nor read, and V2 results hold structure in DependenciesPath instead. Equality compares
 * id, direct and development flags, additional data, module type, children and target frameworks.
 * The plugin, test, possible-private and npm-verified flags are not part of it.
 */
using Newtonsoft.Json;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

public sealed class ResolvedDependencyV2 : ResolvedDependency
{
    [JsonIgnore]
    public List<ChildDependencyId> Children { get; set; } = new();

    [JsonConstructor]
    public ResolvedDependencyV2(ResolvedDependencyId id, bool isDirect, bool isDevelopment,
        ResolvingModuleType resolvingModuleType, bool isPluginDependency, bool isTestDependency,
        ResolvedDependencyAdditionalData? additionalData = default,
        IEnumerable<string>? targetFrameworks = default, bool potentialPrivate = false, bool isNpmVerified = false) :
        base(id,
            isDirect, isDevelopment,
            resolvingModuleType,
            isPluginDependency, isTestDependency, additionalData, targetFrameworks, potentialPrivate, isNpmVerified)
    {
    }

    public ResolvedDependencyV2(Guid id, string name, string version, bool isDirect, bool isDevelopment,
        ResolvingModuleType
            resolvingModuleType, bool isPluginDependency = false, bool isTestDependency = false,
        ResolvedDependencyAdditionalData? additionalData = default,
        IEnumerable<ChildDependencyId>? children = default, IEnumerable<string>? targetFrameworks = default,
        bool potentialPrivate = false, bool isNpmVerified = false) : this(
        new ResolvedDependencyId(id, name, version), isDirect,
        isDevelopment, resolvingModuleType, isPluginDependency,
        isTestDependency, additionalData, targetFrameworks, potentialPrivate, isNpmVerified)
    {
        if (children is not null)
        {
            Children.AddRange(children);
        }
    }

    public override bool Equals(object? obj)
    {
        if (obj is not ResolvedDependencyV2 other)
        {
            return false;
        }

        // Except is a set difference, so checking it both ways compares children regardless of
        // order and repeats; [A, A, B] equals [B, A] for the same items.
        var difference = Children.Except(other.Children);
        var reverseDifference = other.Children.Except(Children);

        // A null TargetFrameworks is replaced with an empty set on both objects so SetEquals can
        // run, which also changes the other object.
        TargetFrameworks ??= new HashSet<string>();
        other.TargetFrameworks ??= new HashSet<string>();

        return Id.Equals(other.Id) && IsDirect == other.IsDirect && IsDevelopment == other.IsDevelopment &&
               AdditionalData.Equals(other.AdditionalData) &&
               ResolvingModuleType == other.ResolvingModuleType &&
               !difference.Any() && !reverseDifference.Any() &&
               TargetFrameworks.SetEquals(other.TargetFrameworks);
    }

    public override int GetHashCode()
    {
        // Children and target frameworks are left out of the hash, but every field it uses is also
        // compared in Equals.
        return HashCode.Combine(Id, IsDirect, IsDevelopment, ResolvingModuleType, AdditionalData);
    }

    public override string ToString()
    {
        return Id.ToString();
    }
}
