/*
 * Implements the npm service with the npm executable found on the path, forwarding each call to
 * the given command executor together with the fixed name npm. Unlike the fallback service, it
 * runs real installs. The executor is passed in on each call and keeps the provider chosen during
 * IsInstalled, so later calls only see that provider when they are given the same executor.
 */
using System.Threading.Tasks;
using Peldera.SourceResolver.Infrastructure.Extensions;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Npm.Models;

namespace Peldera.SourceResolver.Npm.Services
{
    public class NpmService : INpmService
    {
        /// <summary>
        /// Used as the executable at the start of each built command, as in npm --version.
        /// </summary>
        private const string NpmPath = "npm";
        private readonly IRestClient _restClient;

        public NpmService(IRestClient restClient)
        {
            _restClient = restClient;
        }

        public async Task<bool> IsInstalled(INpmCommandExecutor npmCommandExecutor)
        {
            // npm is probed, and its command provider chosen, only when node runs. A missing node
            // returns false at once.
            var installed = await npmCommandExecutor.IsNodeInstalled();
            if (installed)
            {
                installed = await npmCommandExecutor.IsNpmInstalled(NpmPath);
            }
            return installed;
        }

        public async Task<PackageVersion> NpmVersion(INpmCommandExecutor npmCommandExecutor)
        {
            return await npmCommandExecutor.NpmVersion(NpmPath);
        }

        /// <summary>
        /// Returns the executor's task directly. A non-zero exit surfaces as PrerequisiteException
        /// when the task is awaited.
        /// </summary>
        public Task<bool> GetPackageLockConfigValue(INpmCommandExecutor npmCommandExecutor, string dirPath)
        {
            return npmCommandExecutor.GetPackageLockConfigValue(NpmPath, dirPath);
        }

        public async Task GeneratePackageLockFile(INpmCommandExecutor npmCommandExecutor, string dirPath, string configFilePath = null)
        {
            await npmCommandExecutor.GeneratePackageLockFile(NpmPath, dirPath, configFilePath);
        }

        public Task<NpmListResult> GenerateDependencyTree(INpmCommandExecutor npmCommandExecutor, string dirPath, bool hasWorkspaces, bool isWorkspace, bool isPackageLockNotAllowed)
        {
            return npmCommandExecutor.GenerateDependencyTree(NpmPath, dirPath, hasWorkspaces, isWorkspace, isPackageLockNotAllowed);
        }

        public async Task RunInstallCommand(INpmCommandExecutor npmCommandExecutor, string dirPath, string configFilePath = null)
        {
            // The executor tolerates exit code 1 from install and throws on other non-zero codes.
            await npmCommandExecutor.RunInstallCommand(NpmPath, dirPath, configFilePath);
        }

        public async Task<bool> IsSignaturesVerified(INpmCommandExecutor npmCommandExecutor, string dirPath)
        {
            return await npmCommandExecutor.IsSignaturesVerified(NpmPath, dirPath);
        }
        
        public async Task<bool> IsRegistryUnreachable(string registry)
        {
            // A null or empty registry counts as reachable with no network call. For example, a
            // null registry gives false.
            var isRegistryUnreachable = !string.IsNullOrEmpty(registry);
            if (isRegistryUnreachable)
            {
                isRegistryUnreachable = await _restClient.UrlIsUnreachable(registry);
            }

            return isRegistryUnreachable;
        }
    }
}
