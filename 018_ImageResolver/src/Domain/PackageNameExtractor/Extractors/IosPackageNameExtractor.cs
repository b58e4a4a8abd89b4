using ImageResolver.Domain.Models;

namespace ImageResolver.Domain.PackageNameExtractor.Extractors;

/// <summary>
/// CocoaPods and Swift packages are named by their purl path ("pkg:swift/github.com/owner/repo@1.0"
/// gives "github.com/owner/repo").
/// </summary>
public class IosPackageNameExtractor : IPackageNameExtractor
{
    public bool CanExtract(SyftArtifact artifact) =>
        artifact.Type is "pod" or "swift";

    public string ExtractName(SyftArtifact artifact)
    {
        var purl = artifact.Purl;
        var typeEnd = purl?.IndexOf('/') ?? -1;
        if (typeEnd < 0)
        {
            return null;
        }

        return Uri.UnescapeDataString(purl[(typeEnd + 1)..].Split('@', '?')[0]);
    }
}
