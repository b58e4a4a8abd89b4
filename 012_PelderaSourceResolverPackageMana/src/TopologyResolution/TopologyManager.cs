/*
 * Keeps an in-memory project graph keyed by each project's content hash. Adding a project whose
 * name, version, file and type were seen before returns the Id already stored, so duplicates
 * collapse into one node. A new project is stored as a copy with a freshly generated Guid, so
 * callers must use the returned Id rather than their own. Each parent node keeps its child links
 * as a set of child Ids, so a repeated link is stored once.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.TopologyScan;
using Peldera.SourceResolver.PackageManagersDomain.TopologyResolution.Extensions;

namespace Peldera.SourceResolver.PackageManagersDomain.TopologyResolution
{
    /// <inheritdoc/>
    public sealed class TopologyManager : ITopologyManager
    {
        private readonly IDictionary<int, TopologyNode> _nodes;

        public TopologyManager()
        {
            _nodes = new Dictionary<int, TopologyNode>();
        }

        /// <inheritdoc/>
        public Guid AddProject(TopologyProject project)
        {
            var hash = project.GetHash();

            return _nodes.TryGetValue(hash, out var currentProjectNode)
                ? currentProjectNode.Project.Id
                : AddProject(hash, project);
        }

        private Guid AddProject(int hash, TopologyProject project)
        {
            var newNode = new TopologyNode(project);
            _nodes.Add(hash, newNode);

            return newNode.Project.Id;
        }

        /// <inheritdoc/>
        public void AddChildProject(TopologyProject parentProject, TopologyProject childProject)
        {
            var parentHash = parentProject.GetHash();
            var childHash = childProject.GetHash();

            // If the parent is unknown, or the child equals the parent in content, the call ends
            // with nothing recorded, not even the child project.
            if (!_nodes.TryGetValue(parentHash, out var parentNode) || parentHash == childHash)
            {
                return;
            }

            if (_nodes.TryGetValue(childHash, out var childNode))
            {
                parentNode.ChildProjects.Add(childNode.Project.Id);
                return;
            }

            var childProjectId = AddProject(childHash, childProject);


            parentNode.ChildProjects.Add(childProjectId);
        }

        /// <inheritdoc/>
        public IReadOnlyList<TopologyProject> GetProjects() => _nodes.Values.Select(n => n.Project).ToList();

        /// <inheritdoc/>
        public IReadOnlyList<TopologyLink> GetProjectLinks() => _nodes.SelectMany(
            p => p.Value.ChildProjects.Select(c => new TopologyLink(p.Value.Project.Id, c))).ToList();
    }
}
