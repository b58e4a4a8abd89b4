/*
 * Contract that collects projects and parent-child links, then produces the topology resolution
 * results through EndResolutionResult.
 */
using System;
using System.Collections.Generic;
using Peldera.SourceResolver.PackageManagersDomain.Models.TopologyScan;

namespace Peldera.SourceResolver.PackageManagersDomain.TopologyResolution;

public interface ITopologyResultBuilderService
{
    Guid AddProject(TopologyProject project);
    void AddChildProject(TopologyProject parentProject, TopologyProject childProject);
    IEnumerable<TopologyResolutionResult> EndResolutionResult();
}
