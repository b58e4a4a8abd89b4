/*
 * Implements the npm service for an executable named cx-npm-cli. It passes that name and the
 * caller's executor into each command call, and it refuses to install dependencies. IsInstalled,
 * through IsNpmInstalled, is what sets the executor's command provider for its npm version. Later
 * calls rely on that provider, so they behave as intended only when they are given the same
 * executor. Signature checks, dependency trees and lock files all run through that one executor.
 */
using System.Threading.Tasks;
using Peldera.SourceResolver.Infrastructure.Extensions;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Npm.Models;

namespace Peldera.SourceResolver.Npm.Services
{
    public sealed class NpmPartialResultFallbackService : INpmService
    {
        private readonly IRestClient _restClient;

        public NpmPartialResultFallbackService(IRestClient restClient)
        {
            _restClient = restClient;
        }
        /// <summary>
        /// Returns the same executable name on every read. Every command here uses it where the
        /// plain service uses npm.
        /// </summary>
        private string NpmPath => "cx-npm-cli";

        public async Task<bool> IsInstalled(INpmCommandExecutor npmCommandExecutor)
        {
            // Node is checked first. The CLI is probed only when node runs, and a successful probe
            // also picks the command provider.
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

        public async Task<bool> GetPackageLockConfigValue(INpmCommandExecutor npmCommandExecutor, string dirPath)
        {
            return await npmCommandExecutor.GetPackageLockConfigValue(NpmPath, dirPath);
        }

        public async Task GeneratePackageLockFile(INpmCommandExecutor npmCommandExecutor, string dirPath, string configFilePath = null)
        {
            await npmCommandExecutor.GeneratePackageLockFile(NpmPath, dirPath, configFilePath);
        }

        public async Task<NpmListResult> GenerateDependencyTree(INpmCommandExecutor npmCommandExecutor, string dirPath, bool hasWorkspaces, bool isWorkspace, bool isPackageLockNotAllowed)
        {
            return await npmCommandExecutor.GenerateDependencyTree(NpmPath, dirPath, hasWorkspaces, isWorkspace, isPackageLockNotAllowed);
        }

        public Task RunInstallCommand(INpmCommandExecutor npmCommandExecutor, string dirPath, string configFilePath = null)
        {
            // Always throws, so any caller that reaches the install step with this service gets
            // NotImplementedException.
            throw new System.NotImplementedException("NpmPartialResultFallbackService should not install dependencies");
        }

        public async Task<bool> IsSignaturesVerified(INpmCommandExecutor npmCommandExecutor, string dirPath)
        {
            return await npmCommandExecutor.IsSignaturesVerified(NpmPath, dirPath);
        }
        
        public async Task<bool> IsRegistryUnreachable(string registry)
        {
            // A null or empty registry is reported as reachable without any request. Otherwise the
            // REST client's check decides, for example when the registry host cannot be reached.
            var isRegistryUnreachable = !string.IsNullOrEmpty(registry);
            if (isRegistryUnreachable)
            {
                isRegistryUnreachable = await _restClient.UrlIsUnreachable(registry);
            }

            return isRegistryUnreachable;
        }
    }
}
