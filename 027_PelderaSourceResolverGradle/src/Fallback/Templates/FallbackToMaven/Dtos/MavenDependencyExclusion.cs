/*
 * Group and artifact pair serialized inside a dependency's exclusions element; the parameterless
 * constructor serves XmlSerializer.
 */
using System.Xml.Serialization;

namespace Peldera.SourceResolver.Gradle.Fallback.Templates.FallbackToMaven.Dtos;

public sealed class MavenDependencyExclusion
{
    public MavenDependencyExclusion(string groupId, string artifactId)
    {
        GroupId = groupId;
        ArtifactId = artifactId;
    }

    public MavenDependencyExclusion() : this(string.Empty, string.Empty)
    {
    }

    [XmlElement("groupId")]
    public string GroupId { get; init; }

    [XmlElement("artifactId")]
    public string ArtifactId { get; init; }

    public override string ToString()
    {
        return $"{GroupId}:{ArtifactId}";
    }
}
