/*
 * Shape of a bundled package's package.json, reading only its dependencies map of package names to
 * versions.
 */
using System.Text.Json.Serialization;

namespace Peldera.SourceResolver.Unity.DependencyResolution.Models;

public sealed class PackageModel
{
    [JsonInclude]
    [JsonPropertyName("dependencies")]
    public IDictionary<string, string> Dependencies = new Dictionary<string, string>();
}
