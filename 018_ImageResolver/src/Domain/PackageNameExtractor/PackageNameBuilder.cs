using ImageResolver.Domain.Models;

namespace ImageResolver.Domain.PackageNameExtractor;

public class PackageNameBuilder : IPackageNameBuilder
{
    private readonly IEnumerable<IPackageNameExtractor> _extractors;

    public PackageNameBuilder(IEnumerable<IPackageNameExtractor> extractors)
    {
        _extractors = extractors;
    }

    /// <summary>
    /// The first extractor that knows the artifact's type names it; otherwise syft's name is kept.
    /// </summary>
    public string BuildName(SyftArtifact artifact)
    {
        var name = _extractors.FirstOrDefault(e => e.CanExtract(artifact))?.ExtractName(artifact);
        return string.IsNullOrWhiteSpace(name) ? artifact.Name : name;
    }
}
