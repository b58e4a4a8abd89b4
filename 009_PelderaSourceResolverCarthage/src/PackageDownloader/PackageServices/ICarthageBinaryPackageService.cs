using System.Threading.Tasks;

namespace Peldera.SourceResolver.Carthage.PackageDownloader.PackageServices
{
    /// <summary>
    /// Defines a service which collect information about individual Carthage packages of type `binary`.
    /// These packages refer to `.json` files which list the actual repository and version of the actual package.
    /// </summary>
    public interface ICarthageBinaryPackageService
    {
        ///<summary>
        ///Obtain the URL for a given 'version'.
        /// </summary>
        Task<string> GetUrlForVersion(string binaryPackageListUrl, string version);
    }
}
