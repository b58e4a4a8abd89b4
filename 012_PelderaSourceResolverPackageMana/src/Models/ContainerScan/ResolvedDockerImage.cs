/*
 * A Docker image found at a path, together with its stages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.ContainerScan;

public sealed class ResolvedDockerImage
{
    public Guid NodeId { get; set; }
    public string Path { get; set; }
    public IEnumerable<ContainerStage> Stages { get; set; }

    [JsonConstructor]
    public ResolvedDockerImage(string path, IEnumerable<ContainerStage> stages, Guid nodeId = default)
    {
        // An empty or omitted node id is replaced by a new Guid, so every image gets a non-empty
        // identifier. A null stage list becomes empty.
        NodeId = nodeId == Guid.Empty ? Guid.NewGuid() : nodeId;
        Path = path;
        Stages = stages ?? Enumerable.Empty<ContainerStage>();
    }
}
