/*
 * A topology dependency node made of an identity and a module type, with the type written as its
 * enum name. The only constructor is private and marked for JSON, and it checks the id with
 * Ensure.NotNull.
 */
using System;
using Peldera.Infra;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Diagnostics.CodeAnalysis;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.TopologyScan;

[ExcludeFromCodeCoverage]
public sealed class TopologyProjectDependency
{
    public TopologyProjectDependencyId Id { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public TopologyModuleType ResolvingModuleType { get; set; }

    [JsonConstructor]
    private TopologyProjectDependency(TopologyProjectDependencyId id, TopologyModuleType resolvingModuleType)
    {
        Ensure.NotNull(nameof(id), id);
        Id = id;
        ResolvingModuleType = resolvingModuleType;
    }

    public override bool Equals(object obj)
    {
        return obj is TopologyProjectDependency dependency &&
               Id.Equals(dependency.Id) &&
               ResolvingModuleType == dependency.ResolvingModuleType;
    }

    /// <summary>
    /// Hashes only Id; equal objects share an Id so hashes agree, while same-Id nodes with
    /// different module types collide but stay unequal.
    /// </summary>
    public override int GetHashCode() => Id.GetHashCode();

    public override string ToString() => Id.ToString();
}
