/*
 * Declares the contract for fetching a scan's project archive and unpacking it into a given
 * folder.
 */
using System.Threading.Tasks;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Infrastructure.CodeDownloader
{
    public interface IProjectCodeDownloader
    {
        Task DownloadAndExtractCode(IScanArguments scanArguments, string projectFolderPath);
    }
}
