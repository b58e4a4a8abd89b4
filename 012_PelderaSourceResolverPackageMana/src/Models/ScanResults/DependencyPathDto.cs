/*
 * Pairs a node id string with its path as a raw JSON object; neither is checked.
 */
using Newtonsoft.Json.Linq;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;

public sealed class DependencyPathDto
{
    public DependencyPathDto(string nodeId, JObject path)
    {
        NodeId = nodeId;
        Path = path;
    }

    public string NodeId { get; set; }

    public JObject Path { get; set; }
}
