using System.Threading.Tasks;
using Peldera.SourceResolver.Npm.Models;

namespace Peldera.SourceResolver.Npm.Services
{
    /// <summary>
    /// Binds a fixed npm executable to an executor; each call passes the executor in.
    /// </summary>
    public interface INpmService
    {
        Task<bool> IsInstalled(INpmCommandExecutor npmCommandExecutor);
        Task<PackageVersion> NpmVersion(INpmCommandExecutor npmCommandExecutor);
        Task<bool> GetPackageLockConfigValue(INpmCommandExecutor npmCommandExecutor, string dirPath);
        Task GeneratePackageLockFile(INpmCommandExecutor npmCommandExecutor, string dirPath, string configFilePath = null);

        /// <summary>
        /// Runs the require dependencies tree command.
        /// </summary>
        Task<NpmListResult> GenerateDependencyTree(INpmCommandExecutor npmCommandExecutor, string dirPath,
            bool hasWorkspaces, bool isWorkspace, bool isPackageLockNotAllowed);

        /// <summary>
        /// Runs required npm install command.
        /// </summary>
        Task RunInstallCommand(INpmCommandExecutor npmCommandExecutor, string dirPath, string configFilePath = null);

        /// <summary>
        /// True only when the audit signatures command succeeds.
        /// </summary>
        Task<bool> IsSignaturesVerified(INpmCommandExecutor npmCommandExecutor, string dirPath);
        
        /// <summary>
        /// Verifies if the registry is accessible not to waste time trying to scan
        /// </summary>
        Task<bool> IsRegistryUnreachable(string registry);
    }
}
