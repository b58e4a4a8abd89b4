using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ImageResolver.Domain.Models;

/// <summary>
/// The parts of syft's JSON output ("syft &lt;image&gt; -o json") that the resolver reads.
/// </summary>
public class SyftOutput
{
    [JsonProperty("artifacts")] public List<SyftArtifact> Artifacts { get; set; } = new();
    [JsonProperty("source")] public SyftSource Source { get; set; }
    [JsonProperty("distro")] public JObject Distro { get; set; }
}

public class SyftSource
{
    [JsonProperty("id")] public string Id { get; set; }
    [JsonProperty("metadata")] public JObject Metadata { get; set; }
}

public class SyftArtifact
{
    [JsonProperty("id")] public string Id { get; set; }
    [JsonProperty("name")] public string Name { get; set; }
    [JsonProperty("version")] public string Version { get; set; }
    [JsonProperty("type")] public string Type { get; set; }
    [JsonProperty("purl")] public string Purl { get; set; }

    /// <summary>
    /// Strings in older syft versions, objects with a "value" in newer ones.
    /// </summary>
    [JsonProperty("licenses")] public JArray Licenses { get; set; }

    [JsonProperty("locations")] public List<SyftLocation> Locations { get; set; } = new();
    [JsonProperty("metadata")] public JObject Metadata { get; set; }
}

public class SyftLocation
{
    [JsonProperty("path")] public string Path { get; set; }
    [JsonProperty("layerID")] public string LayerId { get; set; }
}
