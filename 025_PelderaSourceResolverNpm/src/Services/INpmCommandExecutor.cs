/*
 * Declares the npm operations run for a project folder: checking for node and npm, reading the npm
 * version, reading the package-lock setting, creating a lock file, installing, listing the
 * dependency tree, checking signatures and finding the lock folder. Every method except
 * IsNodeInstalled takes the npm executable path first.
 */
using System.Threading.Tasks;
using Peldera.SourceResolver.Npm.Models;

namespace Peldera.SourceResolver.Npm.Services
{
    public interface INpmCommandExecutor
    {
        Task<bool> IsNodeInstalled();
        Task<bool> IsNpmInstalled(string npmPath);
        Task<PackageVersion> NpmVersion(string npmPath);
        Task<bool> GetPackageLockConfigValue(string npmPath, string dirPath);
        Task GeneratePackageLockFile(string npmPath, string dirPath, string configFilePath);

        /// <summary>
        /// Runs required npm install command.
        /// </summary>
        Task RunInstallCommand(string npmPath, string dirPath, string configFilePath = null);

        /// <summary>
        /// Runs the require dependencies tree command.
        /// </summary>
        Task<NpmListResult> GenerateDependencyTree(string npmPath, string dirPath, bool hasWorkspaces,
            bool isWorkspace, bool isPackageLockNotAllowed);
        Task<bool> IsSignaturesVerified(string npmPath, string dirPath);
        Task<string> GetPackageLockFolder(string npmPath, string dirPath);
    }
}
