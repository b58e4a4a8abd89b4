/*
 * Contract for collecting a Carthage package's manifest files, given a local base path, and for
 * fetching its release version as a string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.Carthage.DTO;

namespace Peldera.SourceResolver.Carthage.PackageDownloader.PackageServices
{
    public interface ICarthagePackageDownloaderService
    {
        Task<IEnumerable<CarthageManifestFile>> CollectInformationFromPackageReference(CarthagePackage package, string localBasePath);
        Task<string> GetReleaseVersion(CarthagePackage package);
    }
}
