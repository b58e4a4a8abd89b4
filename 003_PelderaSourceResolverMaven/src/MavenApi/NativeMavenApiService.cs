/*
 * Runs the external maven-resolver tool for one manifest and loads its JSON output into a
 * dependency resolution service. After an installation check, it prepares a local repository
 * folder and a randomly named output file under the base directory. It then runs the resolver
 * there and deserializes the file into a MavenDependenciesTree. A recursive walk adds each node
 * and links children to parents; whether any direct node failed selects PartialResults or
 * FullResults. Both temporary resources are disposed in finally.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Peldera.SourceResolver.Maven.CommandExecutor;
using Peldera.SourceResolver.Maven.CommandGenerator;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Newtonsoft.Json;
using ResolvedDependencyCreatorV2 = Peldera.SourceResolver.Maven.ResolvedDependencyCreatorV2;

namespace Peldera.SourceResolver.Maven.MavenApi;

internal sealed class NativeMavenApiService : INativeMavenApiService
{
    private readonly IMavenCommandExecutor _mavenCommandExecutor;
    private readonly IMavenCommandGenerator _mavenCommandGenerator;
    private readonly IOperatingSystemProvider _operatingSystemProvider;
    private readonly IFileSystem _fileSystem;
    private readonly IUserContext _userContext;
    private readonly IExtendedLogger _logger;

    public NativeMavenApiService(IOperatingSystemProvider operatingSystemProvider,
        IMavenCommandGenerator mavenCommandGenerator,
        IMavenCommandExecutor mavenCommandExecutor, IUserContextProvider userContextProvider,
        IFileSystem fileSystem, IExtendedLogger logger)
    {
        _userContext = userContextProvider.GetUserContext();
        _operatingSystemProvider = operatingSystemProvider;
        _mavenCommandGenerator = mavenCommandGenerator;
        _mavenCommandExecutor = mavenCommandExecutor;
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public async Task TryResolvePartialResults(IDependencyResolutionService dependencyResolutionService,
        string baseDirectory, string manifestRelativePath, bool ignorePrivateRepos = false,
        ResolvingModuleType resolvingModuleType = ResolvingModuleType.Maven)
    {
        // A missing tool is reported only through the status, with no exception, so the handler's
        // catch does not run.
        if (!await _mavenCommandExecutor.IsNativeMavenApiInstalled())
        {
            dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
            return;
        }

        // This call sits outside the try, so its exceptions reach the caller unwrapped. The
        // returned object's ToString becomes the l= argument, and the object is disposed in
        // finally.
        var localRepositoryFolder = MavenResolution.GetLocalRepository(baseDirectory, _logger, _fileSystem,
            _operatingSystemProvider);

        // The output path is a fresh random name inside baseDirectory, which is also the directory
        // the resolver process runs in.
        var outputFile = _fileSystem.Path.Combine(baseDirectory, _userContext.GetRandomFileName());
        // Deletes the output file when disposed; the finally block disposes it after both success
        // and failure.
        var disposableOutputFile = new Infrastructure.Utils.Disposable(() =>
        {
            _fileSystem.DeleteFile(outputFile, _logger);
            return;
        }, _logger);


        try
        {
            var args = _mavenCommandGenerator.BuildResolveDependenciesNativeApiArgs(manifestRelativePath,
                localRepositoryFolder.ToString(), outputFile, ignorePrivateRepos);

            var result = await _mavenCommandExecutor.InvokeCliService(baseDirectory, args);
            if (result.ExitCode != 0)
            {
                _logger.Debug($"Maven dependency resolution step has failed with exit code {result.ExitCode}");
                // This exception is caught below and wrapped, so its specific message ends up in
                // the InnerException.
                throw new MavenApiException(
                    $"Could not resolve dependencies of project at {manifestRelativePath}: {result.Error}");
            }

            // A read or JSON parse failure surfaces as a MavenApiException naming the file, which
            // is then wrapped once more below.
            var mavenDependencies = ReadResolvedDependencies(outputFile);
            // Example: with two direct nodes where one has a failure entry, that node is skipped,
            // the walk returns true and the status becomes PartialResults. With no failing direct
            // node the status is FullResults.
            var dependencyResolutionStatus =
                AggregateResolvedDependencies(dependencyResolutionService, mavenDependencies.HierarchicalDependencies,
                    resolvingModuleType, null, null, true)
                    ? DependencyResolverStatus.PartialResults
                    : DependencyResolverStatus.FullResults;
            dependencyResolutionService.SetDependencyResolverStatus(dependencyResolutionStatus);
        }
        catch (Exception e)
        {
            // Every exception from the try block leaves as a MavenApiException with this generic
            // message. This includes a null HierarchicalDependencies reaching the foreach.
            throw new MavenApiException("Failed to resolve maven dependencies due to an unexpected error", e);
        }
        finally
        {
            localRepositoryFolder.Dispose();
            disposableOutputFile.Dispose();
        }
    }

    /// <summary>
    /// Recursive walk. The top call passes isDirect true and no parent, and nested calls pass the
    /// created dependency as parent with isDirect false. Nested calls always have a parent, so only
    /// direct nodes are ever skipped, and a failing transitive node is still added. The method
    /// returns true when a node was skipped.
    /// </summary>
    private bool AggregateResolvedDependencies(IDependencyResolutionService dependencyResolutionService,
        IEnumerable<HierarchicalMavenDependencyNode> nodes, ResolvingModuleType resolvingModuleType,
        ResolvedDependency parent = null,
        List<ResolvedDependency> dependencies = null, bool isDirect = true)
    {
        if (dependencies == null)
        {
            dependencies = new List<ResolvedDependency>();
        }

        var treeHasErrors = false;
        var repositoryNotAvailableError = false;
        foreach (var node in nodes)
        {
            repositoryNotAvailableError = repositoryNotAvailableError || IsRepositoryNotAvailableError(node);

            // Scope decides the development flag, each dependency gets a fresh Guid, and the false
            // argument leaves it unmarked as potentially private.
            var isDev = MavenResolution.IsDevelopmentScope(node.Scope);
            var resolvedDependency = ResolvedDependencyCreatorV2.CreateMaven(Guid.NewGuid(), node.GroupId,
                node.ArtifactId, node.Version, isDirect, isDev, false, resolvingModuleType);
            if (parent is null)
            {
                // A null Failures collection makes this comparison false, so the node counts as
                // resolved.
                if (node.Failures?.Count > 0)
                {
                    // A failing direct node is reported as a potential private package instead of
                    // being added, and its subtree is not walked.
                    AddPotentialPrivatePackage(dependencyResolutionService, isDev, resolvedDependency.Id);

                    _logger.Warning(
                        $"Skipping the node {node} due to errors: {string.Join(',', node.Failures.Select(f => $"[{f.Reason}:{f.Details}]"))}");
                    treeHasErrors = true;
                    continue;
                }
            }

            // Each node that is not skipped is added, then linked to its parent only when the
            // parent is a ResolvedDependencyV2.
            dependencyResolutionService.AddDependency(resolvedDependency);
            if (parent is ResolvedDependencyV2 parentTyped)
            {
                dependencyResolutionService.AddChildDependency(parentTyped, resolvedDependency);
            }

            if (node.NestedDependencies != null)
            {
                var nestedErrors = AggregateResolvedDependencies(dependencyResolutionService,
                    node.NestedDependencies, resolvingModuleType,
                    resolvedDependency, dependencies, false);
                treeHasErrors = treeHasErrors || nestedErrors;
            }
        }

        return treeHasErrors;
    }

    private void AddPotentialPrivatePackage(IDependencyResolutionService dependencyResolutionService, bool isDev,
        Package package)
    {
        // Development-scope packages go to the named potentialPrivateDev argument, and all others
        // go to the first positional argument.
        if (isDev)
        {
            dependencyResolutionService.AddPotentialPrivatePackage(potentialPrivateDev: new List<Package> { package });
        }
        else
        {
            dependencyResolutionService.AddPotentialPrivatePackage(new List<Package> { package });
        }
    }

    /// <summary>
    /// Returns true when any failure on the node has code RepositoryNotAccessible; null Failures
    /// gives false.
    /// </summary>
    private static bool IsRepositoryNotAvailableError(MavenDependencyNode node) =>
        node.Failures?.FirstOrDefault(f => f.Code == ResolutionFailureCode.RepositoryNotAccessible) != null;

    private MavenDependenciesTree ReadResolvedDependencies(string filePath)
    {
        try
        {
            var rawMavenDependenciesFile = _fileSystem.ReadFile(filePath, _logger);
            _logger.Debug("Response data from maven resolver library: " + rawMavenDependenciesFile);
            var mavenDependencies =
                JsonConvert.DeserializeObject<MavenDependenciesTree>(rawMavenDependenciesFile);
            return mavenDependencies;
        }
        catch (Exception e)
        {
            // The message embeds e.ToString(), so it includes the inner exception's stack trace.
            throw new MavenApiException($"Could not read the resolved dependencies from {filePath}: {e}", e);
        }
    }
}
