/*
 * Gives the package name to use for a syft artifact.
 */
using ImageResolver.Domain.Models;

namespace ImageResolver.Domain.PackageNameExtractor;

public interface IPackageNameBuilder
{
    string BuildName(SyftArtifact artifact);
}
