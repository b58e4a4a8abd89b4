/*
 * Extra coordinates of a resolved dependency, namely an artifact id, a group id and a resolved
 * URL. Instances are compared and hashed on all three, and null properties are left out when
 * serialized.
 */
using Newtonsoft.Json;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
public sealed class ResolvedDependencyAdditionalData
{
    public string ArtifactId { get; set; }
    public string GroupId { get; set; }
    public string ResolvedUrl { get; set; }

    public override bool Equals(object? obj)
    {
        return obj is ResolvedDependencyAdditionalData additionalData && ResolvedUrl == additionalData.ResolvedUrl &&
               ArtifactId == additionalData.ArtifactId && GroupId == additionalData.GroupId;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(ArtifactId, GroupId, ResolvedUrl);
    }
}
