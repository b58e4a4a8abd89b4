using ImageResolver.Domain.Models;

namespace ImageResolver.Domain.PackageNameExtractor;

/// <summary>
/// Gives the name under which packages of some syft types are known ("group:artifact" for Maven).
/// </summary>
public interface IPackageNameExtractor
{
    bool CanExtract(SyftArtifact artifact);

    string ExtractName(SyftArtifact artifact);
}
