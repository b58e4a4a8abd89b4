/*
 * One lock file package: its resolved version, its depth (the resolver treats 0 as direct), its
 * source, and the names and versions it depends on. Strings default to empty and the map starts
 * empty when absent.
 */
using System.Text.Json.Serialization;

namespace Peldera.SourceResolver.Unity.DependencyResolution.Models.LockFile;

public sealed class PackageLockDependencyEntry
{
    [JsonPropertyName("version")]
    public string Version { get; init; } = string.Empty;

    [JsonInclude]
    [JsonPropertyName("depth")]
    public int Depth { get; init; }

    [JsonInclude]
    [JsonPropertyName("source")]
    public string Source { get; init; } = string.Empty;

    [JsonPropertyName("dependencies")]
    public IDictionary<string, string> Dependencies { get; init; } = new Dictionary<string, string>();
}
