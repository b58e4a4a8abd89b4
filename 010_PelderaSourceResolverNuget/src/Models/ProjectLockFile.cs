/*
 * Json model of a package lock file: a format version, plus dependencies keyed first by target
 * framework and then by package name. Each entry holds its type, resolved version and its own
 * dependency map.
 */
using Peldera.SourceResolver.PackageManagersDomain;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Peldera.SourceResolver.Nuget.Models;

public sealed class ProjectLockFile
{
    [JsonProperty(PropertyName = "version")]
    public int Version { get; set; }

    [JsonProperty(PropertyName = "dependencies")]
    public Dictionary<string, Dictionary<string, ProjectLockFileDependency>>? TargetFrameWorks { get; set; }

    public DependencyResolverStatus DependencyResolverStatus { get; set; }
}

public sealed class ProjectLockFileDependency
{
    [JsonProperty(PropertyName = "dependencies")]
    public Dictionary<string, string>? Dependencies { get; set; }

    [JsonProperty(PropertyName = "type")]
    [JsonConverter(typeof(StringEnumConverter))]
    public NugetDependencyType Type { get; set; }

    [JsonProperty(PropertyName = "resolved")]
    public string? Version { get; set; }
}

public enum NugetDependencyType
{
    /// <summary>
    /// Explicit values make Transitive the default for an entry whose type is not set.
    /// </summary>
    Transitive = 0,
    Direct = 1,
    Project = 2,
    CentralTransitive = 3
}
