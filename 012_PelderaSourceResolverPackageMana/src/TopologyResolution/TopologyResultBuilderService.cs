/*
 * Forwards project and link additions to the injected ITopologyManager. At the end, it packs
 * everything the manager holds into a single TopologyResolutionResult.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.TopologyScan;
using Peldera.SourceResolver.PackageManagersDomain.TopologyResolution.Extensions;

namespace Peldera.SourceResolver.PackageManagersDomain.TopologyResolution
{
    public sealed class TopologyResultBuilderService : ITopologyResultBuilderService
    {
        private readonly ITopologyManager _manager;

        public TopologyResultBuilderService(ITopologyManager manager)
        {
            _manager = manager;
        }

        /// <inheritdoc/>
        public Guid AddProject(TopologyProject project)
        {
            return _manager.AddProject(project);
        }

        /// <inheritdoc/>
        public void AddChildProject(TopologyProject parentProject, TopologyProject childProject)
        {
            _manager.AddChildProject(parentProject, childProject);
        }

        /// <inheritdoc/>
        public IEnumerable<TopologyResolutionResult> EndResolutionResult()
        {
            // The result is built once per call, and Repeat with a count of 1 yields that same
            // object on every enumeration. Its lists are whatever the manager returns at the
            // moment of the call.
            return Enumerable.Repeat(
                new TopologyResolutionResult()
                {
                    TopologyProjects = _manager.GetProjects(),
                    TopologyLinks = _manager.GetProjectLinks()
                },
                1
            );
        }
    }
}
