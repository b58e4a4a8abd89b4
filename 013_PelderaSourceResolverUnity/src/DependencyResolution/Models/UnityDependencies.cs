/*
 * Shape of the project manifest, reading only its dependencies map of package names to version
 * strings.
 */
using System.Text.Json.Serialization;

namespace Peldera.SourceResolver.Unity.DependencyResolution.Models;

public sealed class UnityDependencies
{
    [JsonInclude]
    [JsonPropertyName("dependencies")]
    public IDictionary<string, string> Dependencies = new Dictionary<string, string>();
}
