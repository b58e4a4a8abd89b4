/*
 * Pairs a project with the set of its child project Ids. The public constructor stores a copy of
 * the project under a new Guid. Clone copies the project and the child set but keeps the same Id.
 */
using Peldera.SourceResolver.PackageManagersDomain.TopologyResolution.Extensions;

namespace Peldera.SourceResolver.PackageManagersDomain.TopologyResolution
{
    public sealed class TopologyNode
    {
        public TopologyProject Project { get; }
        public ISet<Guid> ChildProjects { get; }

        public TopologyNode(TopologyProject project)
        {
            Project = project.CloneTopologyProject(Guid.NewGuid());
            ChildProjects = new HashSet<Guid>();
        }

        private TopologyNode(TopologyNode node)
        {
            Project = node.GetProjectClone();
            ChildProjects = node.GetChildProjectsClone();
        }

        private TopologyProject GetProjectClone() => Project.CloneTopologyProject(Project.Id);

        /// <summary>
        /// This is a new set, so changing a clone's children does not reach the original node.
        /// </summary>
        private ISet<Guid> GetChildProjectsClone() => new HashSet<Guid>(ChildProjects);

        public TopologyNode Clone() => new(this);
    }
}
