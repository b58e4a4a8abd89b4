/*
 * Base for a resolved dependency in both result versions, carrying its id and its direct,
 * development, plugin, test, possible-private and npm-verified flags. It also holds the resolving
 * module type, extra coordinates and target frameworks. Equality, hashing and text all go through
 * Id alone, so two instances with equal ids compare equal whatever their flags.
 */
using Peldera.Infra;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

public abstract class ResolvedDependency
{
    public ResolvedDependencyId Id { get; set; }
    public bool IsDirect { get; set; }
    public bool IsDevelopment { get; set; }
    public bool IsPluginDependency { get; set; }
    public bool IsTestDependency { get; set; }
    public bool PotentialPrivate { get; set; }
    public bool IsNpmVerified { get; set; }

    /// <summary>
    /// The module type is written and read as its enum name, not its number.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public ResolvingModuleType ResolvingModuleType { get; set; }
    public ResolvedDependencyAdditionalData AdditionalData { get; set; } = new();
    public HashSet<string> TargetFrameworks { get; set; } = new();

    [JsonConstructor]
    protected ResolvedDependency(ResolvedDependencyId id, bool isDirect, bool isDevelopment, ResolvingModuleType
            resolvingModuleType,
        bool isPluginDependency, bool isTestDependency,
        ResolvedDependencyAdditionalData? additionalData = default, IEnumerable<string>? targetFrameworks = default,
        bool potentialPrivate = false, bool isNpmVerified = false)
    {
        // Equals, GetHashCode and ToString all dereference Id, so it must be non-null.
        Ensure.NotNull(nameof(id), id);

        Id = id;
        IsDirect = isDirect;
        IsDevelopment = isDevelopment;
        ResolvingModuleType = resolvingModuleType;
        // A null argument keeps the instance from the initializer, so a new object never has null
        // AdditionalData.
        AdditionalData = additionalData ?? AdditionalData;
        IsPluginDependency = isPluginDependency;
        IsTestDependency = isTestDependency;
        PotentialPrivate = potentialPrivate;
        IsNpmVerified = isNpmVerified;

        // Frameworks go into the initialized set, so repeats collapse; net6.0 given twice leaves
        // one entry.
        if (!targetFrameworks.IsNullOrEmpty())
        {
            foreach (var targetFramework in targetFrameworks!)
            {
                TargetFrameworks.Add(targetFramework);
            }
        }
    }

    public override bool Equals(object? obj)
    {
        return obj is ResolvedDependency resolvedDependency && Id.Equals(resolvedDependency.Id);
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }

    public override string ToString()
    {
        return Id.ToString();
    }
}
