/*
 * Contract for building a project topology. Projects are added and get a Guid back, are linked
 * parent to child, and are read back as projects and links.
 */
using System;
using System.Collections.Generic;
using Peldera.SourceResolver.PackageManagersDomain.Models.TopologyScan;

namespace Peldera.SourceResolver.PackageManagersDomain.TopologyResolution;

public interface ITopologyManager
{
    Guid AddProject(TopologyProject project);
    void AddChildProject(TopologyProject parentProject, TopologyProject childProject);
    IReadOnlyList<TopologyLink> GetProjectLinks();
    IReadOnlyList<TopologyProject> GetProjects();
}
