/*
 * Helpers for TopologyProject: one makes a copy under a chosen Id, and one computes a hash over
 * the project's content.
 */
using Peldera.Infra;

namespace Peldera.SourceResolver.PackageManagersDomain.TopologyResolution.Extensions
{
    public static class TopologyProjectExtensions
    {
        public static TopologyProject CloneTopologyProject(this TopologyProject project, Guid id) =>
            new(id, project.Name, project.Version, project.ProjectFile, project.TopologyModuleType);

        /// <summary>
        /// Id is left out of the hash, so copies of one project under different Ids hash alike.
        /// HashCode values can differ between process runs.
        /// </summary>
        public static int GetHash(this TopologyProject item)
        {
            Ensure.NotNull(nameof(item), item);

            var hash = new HashCode();
            hash.Add(item.Name);
            hash.Add(item.Version);
            hash.Add(item.ProjectFile);
            hash.Add(item.TopologyModuleType);

            return hash.ToHashCode();
        }
    }
}
