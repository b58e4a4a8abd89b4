using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.Carthage.DTO;

namespace Peldera.SourceResolver.Carthage.PackageDownloader.PackageServices
{
    /// <summary>
    /// Defines a service which collect information about individual Carthage packages of type `github`.
    /// </summary>
    public interface ICarthageGithubPackageService
    {
        /// <summary>
        /// Files may be fetched under localBasePath; the release tag is resolved separately by
        /// GetReleaseTagForPackage.
        /// </summary>
        Task<IEnumerable<CarthageManifestFile>> CollectGithubRepositoryInformationFromPackageReference(CarthagePackage package, string localBasePath);
        Task<string> GetReleaseTagForPackage(CarthagePackage package);
    }
}
