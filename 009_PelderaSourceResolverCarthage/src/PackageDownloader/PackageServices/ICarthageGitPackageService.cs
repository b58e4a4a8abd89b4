using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.Carthage.DTO;

namespace Peldera.SourceResolver.Carthage.PackageDownloader.PackageServices
{
    /// <summary>
    /// Defines a service which collect information about individual Carthage packages of type `git`.
    /// These packages are accessed through a HTTPS URL.
    /// </summary>
    public interface ICarthageGitPackageService
    {
        /// <summary>
        /// One package may yield several manifest files, one per manifest found.
        /// </summary>
        Task<IEnumerable<CarthageManifestFile>> CollectGitRepositoryInformationFromPackageReference(CarthagePackage package, string remoteUrl);
    }
}
