/*
 * A dependency node that also carries its child nodes, so the nodes form a tree.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver.Maven.MavenApi;

internal class HierarchicalMavenDependencyNode : MavenDependencyNode
{
    public ICollection<HierarchicalMavenDependencyNode> NestedDependencies { get; set; }
}
