using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Yarn;

public sealed partial class YarnDependencyResolver
{
    /// <summary>
    /// Installs with yarn and parses the lock file it writes. A failed install in partial-results
    /// mode is retried by the fallback, which adds the packages one by one; otherwise the failure
    /// is thrown to Resolve, which reports the exception's status.
    /// </summary>
    private async Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesWithInstallation(
        IDependencyResolutionService dependencyResolutionService, IDictionary<string, string> workspaces,
        string workingDirectory, string yarnFilePath, string lockFilePath)
    {
        try
        {
            return await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
                () => ResolveDependenciesWithInstallationNormalFlow(dependencyResolutionService, workspaces,
                    workingDirectory, yarnFilePath),
                "DependencyResolver", lockFilePath, ResolvingModuleType.Yarn.ToString());
        }
        catch (PackageManagerException packageManagerException) when (_scanArguments.ShouldResolvePartialResults)
        {
            packageManagerException.Log(_logger);
            _logger.PackageManagerFallback(ResolvingModuleType.Yarn.ToString(), lockFilePath);

            return await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
                () => ResolveDependenciesWithInstallationFallbackFlow(dependencyResolutionService, workspaces,
                    workingDirectory, yarnFilePath),
                "DependencyResolver", lockFilePath, ResolvingModuleType.Yarn.ToString(), true);
        }
    }
}
