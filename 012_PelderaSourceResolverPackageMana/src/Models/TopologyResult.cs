/*
 * Holds the topology resolution results, starting as an empty list rather than null.
 */
using System.Collections.Generic;
using Peldera.SourceResolver.PackageManagersDomain.Models.TopologyScan;

namespace Peldera.SourceResolver.PackageManagersDomain.Models;

public sealed class TopologyResult
{
    public IReadOnlyCollection<TopologyResolutionResult> TopologyResolutionResults { get; set; } =
        new List<TopologyResolutionResult>();
}
