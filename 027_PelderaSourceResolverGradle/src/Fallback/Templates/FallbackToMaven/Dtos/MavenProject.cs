/*
 * XML-serializable Maven POM model in the POM 4.0.0 namespace. It defaults to model version 4.0.0,
 * a fixed group id, pom packaging and version 1.0.0, and holds dependencies as dependency items
 * under a dependencies element. The parameterless constructor, which XmlSerializer needs, gives an
 * empty artifact id and an empty dependency list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Peldera.SourceResolver.Gradle.Fallback.Templates.FallbackToMaven.Dtos
{
    [XmlRoot("project", Namespace = "http://maven.apache.org/POM/4.0.0")]
    public class MavenProject
    {
     
        [XmlElement("modelVersion")] public string ModelVersion { get; init; } = "4.0.0";
        [XmlElement("groupId")] public string GroupId { get; init; } = "org.fall.back";

        [XmlElement("artifactId")] public string ArtifactId { get; init; }

        [XmlElement("packaging")] public string Packaging { get; init; } = "pom";
        
        [XmlElement("version")] public string Version { get; init; } = "1.0.0";
        
        [XmlArray("dependencies"), XmlArrayItem("dependency")]
        public List<MavenDependency> Dependencies { get; init; }

        public MavenProject(string artifactId)
        {
            ArtifactId = artifactId;
            Dependencies = new List<MavenDependency>();
        }
        
        public MavenProject() : this(string.Empty)
        {
        }
    }
}
