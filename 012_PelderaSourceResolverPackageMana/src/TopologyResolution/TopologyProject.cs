/*
 * Describes one project in a topology by Id, name, version, project file and module type. Each
 * value can be set only during construction or initialization.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.TopologyScan;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Peldera.SourceResolver.PackageManagersDomain.TopologyResolution
{
    public sealed class TopologyProject
    {
        public Guid Id { get; init; }
        public string Name { get; init; }
        public string Version { get; init; }
        public string ProjectFile { get; init; }
        /// <summary>
        /// Newtonsoft writes and reads this enum by its member name rather than by its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public TopologyModuleType TopologyModuleType { get; init; }

        public TopologyProject()
        {
        }

        public TopologyProject(Guid id, string name, string version, string projectFile, TopologyModuleType moduleType)
        {
            Id = id;
            Name = name;
            Version = version;
            ProjectFile = projectFile;
            TopologyModuleType = moduleType;
        }
    }
}
