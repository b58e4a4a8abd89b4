/*
 * Holds the projects and links found by one topology resolution; both are init-only and default to
 * empty lists rather than null.
 */
using System.Collections.Generic;
using Peldera.SourceResolver.PackageManagersDomain.TopologyResolution;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.TopologyScan;

public class TopologyResolutionResult
{
    public IReadOnlyCollection<TopologyProject> TopologyProjects { get; init; } =
        new List<TopologyProject>();

    public IReadOnlyCollection<TopologyLink> TopologyLinks { get; init; } = new List<TopologyLink>();
}
