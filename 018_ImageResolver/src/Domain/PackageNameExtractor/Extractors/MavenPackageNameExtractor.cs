/*
 * Picks the Java package name that PackageNameBuilder uses: the pom's group and artifact ids when
 * both are non-blank, else the two path segments of a Maven purl, else null so the builder falls
 * back to syft's name.
 */
using ImageResolver.Domain.Models;

namespace ImageResolver.Domain.PackageNameExtractor.Extractors;

/// <summary>
/// Java archives are named "groupId:artifactId", from the pom properties or else the purl
/// ("pkg:maven/group/artifact@version").
/// </summary>
public class MavenPackageNameExtractor : IPackageNameExtractor
{
    private const string MavenPurlPrefix = "pkg:maven/";

    public bool CanExtract(SyftArtifact artifact) =>
        artifact.Type is "java-archive" or "jenkins-plugin";

    public string ExtractName(SyftArtifact artifact)
    {
        var pom = artifact.Metadata?["pomProperties"];
        var groupId = pom?.Value<string>("groupId");
        var artifactId = pom?.Value<string>("artifactId");
        if (!string.IsNullOrWhiteSpace(groupId) && !string.IsNullOrWhiteSpace(artifactId))
        {
            return $"{groupId}:{artifactId}";
        }

        if (artifact.Purl?.StartsWith(MavenPurlPrefix) == true)
        {
            var coordinates = artifact.Purl[MavenPurlPrefix.Length..].Split('@', '?')[0].Split('/');
            if (coordinates.Length == 2)
            {
                return $"{Uri.UnescapeDataString(coordinates[0])}:{Uri.UnescapeDataString(coordinates[1])}";
            }
        }

        return null;
    }
}
