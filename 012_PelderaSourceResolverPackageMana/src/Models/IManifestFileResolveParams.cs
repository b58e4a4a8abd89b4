/*
 * Gives the path of the manifest file to resolve as a relative path.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Models;

public interface IManifestFileResolveParams
{
    string ManifestFileRelativePath { get; }
}
