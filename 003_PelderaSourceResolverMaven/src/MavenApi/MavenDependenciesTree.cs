/*
 * Root object deserialized from the maven-resolver JSON output file. NativeMavenApiService walks
 * its HierarchicalDependencies to build the dependency tree.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver.Maven.MavenApi;

internal class MavenDependenciesTree
{
    public ICollection<HierarchicalMavenDependencyNode> HierarchicalDependencies { get; set; }

    public ICollection<MavenDependencyNode> FlatDependencies { get; set; }

    public int DependenciesCount { get; set; }

    public int FailedResolutionsCount { get; set; }
}
