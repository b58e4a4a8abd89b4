/*
 * Maven dependency element with group, artifact, optional version and exclusion list, written
 * through XmlSerializer by MavenTemplate.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Peldera.SourceResolver.Gradle.Fallback.Templates.FallbackToMaven.Dtos;

public sealed class MavenDependency
{
    /// <summary>
    /// Blank or whitespace versions become null, so no version element is written for them.
    /// </summary>
    public MavenDependency(string groupId, string artifactId, string? version)
    {
        GroupId = groupId;
        ArtifactId = artifactId;
        Version = string.IsNullOrWhiteSpace(version) ? null : version;
    }

    /// <summary>
    /// Parameterless constructor required by XmlSerializer.
    /// </summary>
    public MavenDependency() : this(string.Empty, string.Empty, string.Empty)
    {
    }

    [XmlElement("groupId")]
    public string GroupId { get; init; }

    [XmlElement("artifactId")]
    public string ArtifactId { get; init; }

    [XmlElement("version")]
    [DefaultValue(null)]
    public string? Version { get; init; }

    [XmlArray("exclusions")]
    [XmlArrayItem("exclusion")]
    [DefaultValue(null)]
    public List<MavenDependencyExclusion>? Exclusions { get; private set; } = null;

    public override string ToString()
    {
        return $"{GroupId}:{ArtifactId}{(string.IsNullOrEmpty(Version) ? "" : ":" + Version)}";
    }

    /// <summary>
    /// Creates the list on the first call even for an empty sequence, so Exclusions is non-null
    /// afterwards.
    /// </summary>
    public void AddExclusions(IEnumerable<MavenDependencyExclusion> exclusions)
    {
        Exclusions ??= new List<MavenDependencyExclusion>();
        Exclusions.AddRange(exclusions);
    }
}
