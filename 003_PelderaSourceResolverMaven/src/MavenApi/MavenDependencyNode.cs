using System.Collections.Generic;

namespace Peldera.SourceResolver.Maven.MavenApi;

/// <summary>
/// The ToString form "group:artifact:version" is used in the log lines.
/// </summary>
internal class MavenDependencyNode
{
    public string ArtifactId { get; set; }

    public string GroupId { get; set; }

    public string Extension { get; set; }

    public string Classifier { get; set; }

    public string Version { get; set; }

    public ICollection<string> Repositories { get; set; }

    public string Scope { get; set; }

    public bool IsOptional { get; set; }

    public ICollection<ResolutionFailure> Failures { get; set; }

    public string PremanagedVersion { get; set; }

    public string PremanagedScope { get; set; }

    public HierarchicalMavenDependencyNode OverridingNode { get; set; }

    // Some dependencies don't fail and have other dependencies that do fail, this flags the parent if this is the case
    public bool NestedNodeResolutionFailed { get; set; }

    public override string ToString()
    {
        return $"{GroupId}:{ArtifactId}:{Version}";
    }
}
