/*
 * Runs one scan of a folder. It first stores the scan's arguments, feature flags, timeout token
 * and contexts in shared providers and creates a per-execution temp folder. Then, in a child
 * lifetime scope, it collects file metadata, runs the execution-environment analyzers, and sends
 * each manifest picked by the resolve-options analyzers to a container resolver or a dependency
 * resolver looked up by name. Dependency results lose ignored development and test dependencies,
 * and V2 path trees are pruned to match. The finally block disposes and clears the project
 * context, clears the user context and deletes the temp folder even when a step throws.
 */
using System.IO.Abstractions;
using Autofac;
using Autofac.Features.Indexed;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.FolderAnalysis;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.ContainerScan;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.TempFolderManagement;

namespace Peldera.SourceResolver;

/// <summary>
/// Sets the scan's arguments, contexts and feature flags, lists and fingerprints the files, then
/// lets every resolve-options analyzer pick its manifests and runs the resolver each one names.
/// The analyzers and resolvers read the contexts when they are built, so they are resolved only
/// after the contexts are set, in the same async flow.
/// </summary>
public sealed class SourceResolver : ISourceResolver
{
    /// <summary>Folders of version control, dependencies and build output, never scanned.</summary>
    public const string DefaultExcludePatterns =
        "*/.git/*,*/.svn/*,*/.hg/*,*/node_modules/*,*/bower_components/*,*/.venv/*,*/venv/*,*/__pycache__/*,*/vendor/bundle/*,*/.gradle/*,*/Pods/*,*/Carthage/Checkouts/*,*/.idea/*,*/.vs/*";

    /// <summary>
    /// Parent scope; each scan opens and disposes its own child scope from it, so the analyzers and
    /// resolvers built for a scan live only as long as that scan.
    /// </summary>
    private readonly ILifetimeScope _scope;
    /// <summary>
    /// These providers hold per-scan state. The project and user contexts are reset after each
    /// scan; the arguments, feature flags and token are only overwritten by the next scan.
    /// </summary>
    private readonly IScanArgumentsProvider _scanArgumentsProvider;
    private readonly IProjectContextProvider _projectContextProvider;
    private readonly IUserContextProvider _userContextProvider;
    private readonly IFeatureFlagsProvider _featureFlagsProvider;
    private readonly ICancellationTokenProvider _cancellationTokenProvider;
    private readonly IOperatingSystemProvider _operatingSystemProvider;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    public SourceResolver(ILifetimeScope scope, IScanArgumentsProvider scanArgumentsProvider,
        IProjectContextProvider projectContextProvider, IUserContextProvider userContextProvider,
        IFeatureFlagsProvider featureFlagsProvider, ICancellationTokenProvider cancellationTokenProvider,
        IOperatingSystemProvider operatingSystemProvider, IFileSystem fileSystem, IExtendedLogger logger)
    {
        _scope = scope;
        _scanArgumentsProvider = scanArgumentsProvider;
        _projectContextProvider = projectContextProvider;
        _userContextProvider = userContextProvider;
        _featureFlagsProvider = featureFlagsProvider;
        _cancellationTokenProvider = cancellationTokenProvider;
        _operatingSystemProvider = operatingSystemProvider;
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public async Task<ScanResult> ScanProjectAsync(string scanPath, string internalExecutionId, ScanArguments scanArguments,
        IPrivateDependencyInfo privateDependencyInfo = null)
    {
        // scanPath must hold non-whitespace text and scanArguments must not be null;
        // internalExecutionId and privateDependencyInfo may be null.
        Ensure.NotNullOrWhitespace(nameof(scanPath), scanPath);
        Ensure.NotNull(nameof(scanArguments), scanArguments);
        // Taken before any setup, so the reported duration includes temp-folder creation, file
        // analysis and every resolver.
        var startTime = DateTime.UtcNow;

        // The id is written into the caller's own arguments object, and anything reading the
        // arguments through the provider sees it; a null id is stored as null.
        scanArguments.InternalExecutionId = internalExecutionId;
        _scanArgumentsProvider.SetScanArguments(scanArguments);
        _featureFlagsProvider.SetFeatureFlags(scanArguments);
        _cancellationTokenProvider.SetScanCancellationToken(scanArguments.ScanTimeoutInSeconds);

        // Created before the try, so a TempFolderCreationException reaches the caller with no
        // context set and no folder to delete, while the arguments, flags and token set above stay
        // in place.
        var tempFolder = CreateTempFolder(internalExecutionId);
        // Disposed in the finally block before the provider is cleared.
        var projectContext = new ProjectContext(scanPath, tempFolder, scanArguments, privateDependencyInfo);
        _projectContextProvider.SetProjectContext(projectContext);
        _userContextProvider.SetUserContext(new DefaultUserContext(scanArguments, _operatingSystemProvider, _fileSystem));

        try
        {
            // The await using ends with the try block, so the child scope and the components it
            // built are disposed before the finally block's cleanup runs.
            await using var scope = _scope.BeginLifetimeScope();
            var folderAnalyzer = scope.Resolve<IFolderAnalyzer>();
            // The defaults apply unless OverrideDefaultExcludePattern is set, which swaps them for
            // an empty pattern. The user's patterns, or an empty pattern when none are given, are
            // passed separately and so apply in both cases.
            var parameters = new FolderAnalyzerParameters
            {
                ExcludePattern = scanArguments.OverrideDefaultExcludePattern ? new ScanFilePattern() : new ScanFilePattern(DefaultExcludePatterns),
                UserExcludePattern = scanArguments.ExcludePatterns ?? new ScanFilePattern()
            };

            var analyzedFiles = await folderAnalyzer.CollectFileMetadata(parameters);
            // Sorted, so the analyzers see the same file order however the folder analyzer listed
            // them.
            var relativeFilePaths = analyzedFiles.Select(file => file.RelativePath).OrderBy(path => path).ToList();

            // Each analyzer's environments are only counted for the debug log here; the list is
            // not kept or passed on.
            foreach (var environmentAnalyzer in scope.Resolve<IEnumerable<IExecutionEnvironmentAnalyzer>>())
            {
                var environments = await environmentAnalyzer.GetExecutionEnvironment(relativeFilePaths, scanPath);
                _logger.Debug($"{environmentAnalyzer.GetType().Name} found {environments.Count()} execution environments");
            }

            var results = new List<DependencyResolutionResult>();
            // Starts empty, so the result carries an empty container result when no options name a
            // container resolver.
            var containerResults = new ContainerResolutionResult();
            // Both indexes are keyed by ResolveOptions.DependencyResolver; a name registered as a
            // container resolver is checked first and never reaches the dependency resolvers.
            var resolvers = scope.Resolve<IIndex<string, IDependencyResolver>>();
            var containerResolvers = scope.Resolve<IIndex<string, IContainerResolver>>();
            foreach (var optionsAnalyzer in scope.Resolve<IEnumerable<IResolveOptionsAnalyzer>>())
            {
                var configuration = await optionsAnalyzer.GenerateResolveOptions(relativeFilePaths, scanPath);
                foreach (var (manifest, resolveOptions) in configuration.FileResolveConfigurations)
                {
                    // Options for a container resolver (container scanning on) go to it, not to a
                    // dependency resolver.
                    if (containerResolvers.TryGetValue(resolveOptions.DependencyResolver, out var containerResolver))
                    {
                        containerResults = await containerResolver.ResolveContainers(scanPath, resolveOptions);
                        continue;
                    }

                    // ResolveManifest turns a resolver failure into one failed result instead of
                    // throwing. ToList fixes the results, so the filtering below changes the same
                    // objects that are added to the list.
                    var manifestResults = (await ResolveManifest(resolvers, resolveOptions, scanPath, manifest, scanArguments.ShouldUseNewTreeStructure)).ToList();
                    // Development and test dependencies are dropped here when the user asked to
                    // ignore them, whatever the resolver reported.
                    foreach (var manifestResult in manifestResults)
                    {
                        // Example: with IgnoreDevDependencies on and IgnoreTestDependencies off, a
                        // dependency flagged both development and test is removed, while one
                        // flagged only as test stays.
                        manifestResult.RemoveAllDependencies(dependency =>
                            (scanArguments.IgnoreDevDependencies && dependency.IsDevelopment) ||
                            (scanArguments.IgnoreTestDependencies && dependency.IsTestDependency));
                        if (manifestResult is DependencyResolutionResultV2 resultV2)
                        {
                            // The surviving dependencies' node ids decide which path branches
                            // stay, so paths never point at dependencies removed just above.
                            PrunePaths(resultV2.DependenciesPath, resultV2.Dependencies.Select(dependency => dependency.Id.NodeId).ToHashSet());
                        }
                    }

                    results.AddRange(manifestResults);
                }
            }

            // The package name, version and type are null when no private dependency info was
            // passed.
            var sourceResolverResult = new SourceResolverResult
            {
                ScanMetadata = new ScanMetadata
                {
                    ScanPath = scanPath,
                    StartTime = startTime,
                    EndTime = DateTime.UtcNow,
                    ScanArguments = scanArguments,
                    PackageName = privateDependencyInfo?.PrivateDependencyName,
                    PackageVersion = privateDependencyInfo?.PrivateDependencyVersion,
                    PackageType = privateDependencyInfo?.PrivateDependencyType
                },
                AnalyzedFiles = analyzedFiles.OrderBy(file => file.RelativePath).ToList(),
                DependencyResolutionResults = results,
                ContainerResolutionResults = containerResults
            };
            sourceResolverResult.LogResults(_logger);

            return new ScanResult { SourceResolverResult = sourceResolverResult };
        }
        finally
        {
            // The temp folder is deleted last, and DeleteTempFolder swallows its own errors, so a
            // cleanup failure never replaces the scan's result or exception.
            projectContext.Dispose();
            _projectContextProvider.ResetProjectContext();
            _userContextProvider.ResetUserContext();
            DeleteTempFolder(tempFolder);
        }
    }

    /// <summary>Drops the path nodes, with what lies under them, of dependencies no longer in the result.</summary>
    private static void PrunePaths(IDictionary<Guid, DependencyPath> paths, ISet<Guid> keptNodeIds)
    {
        // The keys are copied first because entries are removed while looping. Example: {A:{B,C}}
        // kept {A,C} removes B and keeps A and C; if A is not kept, A goes with its whole subtree,
        // C included.
        foreach (var nodeId in paths.Keys.ToList())
        {
            if (!keptNodeIds.Contains(nodeId))
            {
                paths.Remove(nodeId);
            }
            else
            {
                // Only kept nodes are descended into, and the recursion goes as deep as the path
                // tree.
                PrunePaths(paths[nodeId].Children, keptNodeIds);
            }
        }
    }

    /// <summary>
    /// A resolver that throws fails only its own manifest, which is reported with the module type of
    /// its dependency type and, for a package-manager failure, the status that failure carries.
    /// </summary>
    private async Task<IEnumerable<DependencyResolutionResult>> ResolveManifest(IIndex<string, IDependencyResolver> resolvers,
        ResolveOptions resolveOptions, string scanPath, string manifest, bool newTree)
    {
        try
        {
            // The IIndex indexer throws when no resolver is registered under the name; the catch
            // turns that into a failed result like any other error.
            var resolver = resolvers[resolveOptions.DependencyResolver];
            _logger.Info($"Resolving {manifest} with {resolveOptions.DependencyResolver}");
            // The new-tree and legacy methods take their arguments in different orders.
            return newTree
                ? await resolver.ResolveDependenciesNewTree(resolveOptions, scanPath, manifest)
                : await resolver.ResolveDependencies(scanPath, manifest, resolveOptions);
        }
        catch (Exception ex)
        {
            _logger.Error($"Failed to resolve {manifest}", ex);
            // The failed result is V2 or V1 to match the requested tree mode, so callers get the
            // same result type either way.
            DependencyResolutionResult failed = newTree ? new DependencyResolutionResultV2() : new DependencyResolutionResultV1();
            failed.PackageManagerFile = manifest;
            failed.ResolvingModuleType = resolveOptions.DependencyType.DependencyTypeToResolvingModuleType();
            // A PackageManagerException reports its own Status; any other exception, a missing
            // resolver included, reports FailedToResolve.
            failed.DependencyResolverStatus = (ex as PackageManagerException)?.Status ?? DependencyResolverStatus.FailedToResolve;
            failed.Message = ex.Message;
            return [failed];
        }
    }

    private string CreateTempFolder(string internalExecutionId)
    {
        // The path is the system temp path, then "sca-resolver", then the execution id. With a
        // null id, a new Guid in "N" form (32 hex digits, no dashes) names the folder; scans given
        // the same id share one folder.
        var path = _fileSystem.Path.Combine(_fileSystem.Path.GetTempPath(), "sca-resolver", internalExecutionId ?? Guid.NewGuid().ToString("N"));
        try
        {
            // Succeeds without error when the folder already exists.
            _fileSystem.Directory.CreateDirectory(path);
            return path;
        }
        catch (Exception ex)
        {
            // Any failure is wrapped with the folder path, and the original is kept as the inner
            // exception.
            throw new TempFolderCreationException(path, ex);
        }
    }

    private void DeleteTempFolder(string path)
    {
        try
        {
            // Recursive, so everything the resolvers wrote under the folder goes with it.
            _fileSystem.Directory.Delete(path, true);
        }
        catch (Exception ex)
        {
            // Logged at debug and not rethrown, because this runs in the finally block.
            _logger.Debug($"Could not delete the temporary folder {path}", ex);
        }
    }
}
