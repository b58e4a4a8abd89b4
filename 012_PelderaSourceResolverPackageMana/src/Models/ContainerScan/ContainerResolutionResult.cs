/*
 * Groups a container scan's resolved images with its layers keyed by id; the JSON constructor
 * turns missing arguments into empty collections so both can be enumerated directly.
 */
using Newtonsoft.Json;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.ContainerScan;

public sealed class ContainerResolutionResult
{
    public List<ResolvedDockerImage> ImagePaths { get; set; }
    public IDictionary<string, ContainerLayer> Layers { get; set; }

    [JsonConstructor]
    public ContainerResolutionResult(IEnumerable<ResolvedDockerImage>? imagePaths = default,
        IDictionary<string, ContainerLayer>? layers = default)
    {
        // ToList builds a new list, so later changes to the caller's sequence do not reach
        // ImagePaths.
        ImagePaths = imagePaths?.ToList() ?? new List<ResolvedDockerImage>();
        Layers = layers ?? new Dictionary<string, ContainerLayer>();
    }
}
