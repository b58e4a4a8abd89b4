/*
 * Resolves the dependencies of one Gradle build file, and of the modules it lists, into dependency
 * resolution results. The build file's text is saved and rewritten through a preprocessor. The
 * code then checks that Gradle or a Gradle wrapper is present and runs the normal flow, where each
 * manifest's text tree is fed through the stateful dependency resolution service. That service is
 * reset before each manifest and closed by EndDependencyResolution. On a PackageManagerException,
 * and only when partial results are allowed, a fallback builds a Maven template or a fallback
 * Gradle project. After the fallback, every saved file's text is written back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac.Features.Indexed;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Gradle.Fallback;
using Peldera.SourceResolver.Gradle.Models;
using Peldera.SourceResolver.Gradle.PreProcessors;
using Peldera.SourceResolver.Gradle.Services;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.CrossPMCommunication;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;
using MediatR;
using MoreLinq;

namespace Peldera.SourceResolver.Gradle;

internal sealed class AssemblyAnchor
{
}

public sealed class GradleDependencyResolver : IDependencyResolver
{
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IFileSystem _fileSystem;
    private readonly IPreProcessor _deprecatedMethodsPreProcessor;
    private readonly IGradleFallbackService _fallbackService;
    private readonly IGradleService _gradleService;
    private readonly IScanArguments _scanArguments;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IFeatureFlags _featureFlags;
    private readonly IMediator _mediator;
    /// <summary>
    /// Taken once in the constructor and passed to every file read, file write and mediator call,
    /// so cancelling the scan stops all of them.
    /// </summary>
    private readonly CancellationToken _cancellationToken;

    /// <summary>
    /// Scan arguments and feature flags are read once here, so later changes to those providers are
    /// not seen by this instance. The preprocessor is looked up by its key in the keyed index.
    /// </summary>
    public GradleDependencyResolver(IGradleService gradleService, IGradleFallbackService fallbackService, IIndex<string, IPreProcessor> preProcessors, IScanArgumentsProvider scanArgumentsProvider, IDependencyResolutionService dependencyResolutionService, IFileSystem fileSystem, IExtendedLogger logger, IExecutionTimeCollector executionTimeCollector, IFeatureFlagsProvider featureFlagsProvider, ICancellationTokenProvider cancellationTokenProvider, IMediator mediator)
    {
        _logger = logger;
        _gradleService = gradleService;
        _fallbackService = fallbackService;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _dependencyResolutionService = dependencyResolutionService;
        _fileSystem = fileSystem;
        _deprecatedMethodsPreProcessor = preProcessors["DeprecatedMethodsPreProcessor"];
        _executionTimeCollector = executionTimeCollector;
        _featureFlags = featureFlagsProvider.GetFeatureFlags();
        _mediator = mediator;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    /// <summary>
    /// Both public entry points delegate to the same method; only their parameter order differs.
    /// </summary>
    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptions resolveOptions)
    {
        return TryResolveDependencies(resolveOptions, baseDirectory, relativeFilePath);
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(ResolveOptions resolveOptions, string baseDirectory, string relativeFilePath)
    {
        return TryResolveDependencies(resolveOptions, baseDirectory, relativeFilePath);
    }

    private async Task<IEnumerable<DependencyResolutionResult>> TryResolveDependencies(ResolveOptions resolveOptions, string baseDirectory, string relativeFilePath)
    {
        Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
        Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);
        // Guards the cast two lines below, so any other ResolveOptions type fails here with this
        // message.
        Ensure.That($"Must be of type {typeof(GradleResolveOptions)}", resolveOptions is GradleResolveOptions);

        var gradleResolveOptions = (GradleResolveOptions)resolveOptions;
        var originalContentOfFiles = new Dictionary<string, string>();
        var buildFilePath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);

        // The original text is saved before the rewrite. The fallback's finally block later uses
        // this dictionary entry, keyed by the combined path, to write it back.
        await KeepBuildFile(originalContentOfFiles, buildFilePath);

        // No entry exists when the build file is missing, so the preprocessing step is skipped in
        // that case.
        if (originalContentOfFiles.TryGetValue(buildFilePath, out var buildFileContent))
        {
            await ChangeTasksToUseDoLast(buildFilePath, buildFileContent);
        }

        // Gradle runs from the folder that holds the build file, not from baseDirectory.
        string workingDirectory = _fileSystem.Path.GetDirectoryName(buildFilePath);

        return await TryResolveDependenciesNewTree(baseDirectory, relativeFilePath, workingDirectory, gradleResolveOptions, originalContentOfFiles);
    }

    private async Task<IEnumerable<DependencyResolutionResult>> TryResolveDependenciesNewTree(string projectDirectory, string relativeFilePath, string workingDirectory, GradleResolveOptions resolveOptions, Dictionary<string, string> originalContentOfFiles)
    {
        // The shared service is reset and pre-marked GradleNotAvailable. An early return,
        // such as when Gradle is missing, still ends a resolution with a defined status and file.
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Gradle);
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.GradleNotAvailable);

        // The reply reports plain Gradle and the wrapper separately; either one is enough to
        // continue.
        var gradleInfo = await _gradleService.IsInstalled(workingDirectory, resolveOptions.UseGradleWrapper);

        if (!gradleInfo.GradleInstalled && !gradleInfo.GradleWrapperInstalled)
        {
            _logger.Error("Gradle package manager is not installed");
            return EndDependencyResolution().ToArray();  // return empty result to not break a NewTree DependencyResolutionService state
        }

        // The caller's choice is replaced by what was detected. For example, if only plain Gradle
        // is found, the flag becomes false and plain Gradle is used.
        resolveOptions.UseGradleWrapper = gradleInfo.GradleWrapperInstalled;

        try
        {
            return await GenerateDependencyTree(projectDirectory, workingDirectory, relativeFilePath, resolveOptions.IgnoreFailedPackages, resolveOptions.UseGradleWrapper, resolveOptions.MainGradle, resolveOptions.Modules, originalContentOfFiles);
        }
        catch (PackageManagerException e)
        {
            e.Log(_logger);
            _dependencyResolutionService.SetDependencyResolverStatus(e.Status);
            _dependencyResolutionService.SetMessage($"Gradle package manager failed - {e.Message}");
            return EndDependencyResolution().ToArray();
        }
        catch (Exception e)
        {
            _logger.Warning("GradleDependencyResolver failed.", e);
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
            _dependencyResolutionService.SetMessage($"GradleDependencyResolver failed - {e.Message}");
            return EndDependencyResolution().ToArray();
        }
    }

    /// <summary>
    /// Returns one result per input entry, in order, whether or not that entry succeeded. For
    /// example, a main project plus two modules gives three results.
    /// </summary>
    private IEnumerable<DependencyResolutionResult> PopulateDependencyResolutionService(IEnumerable<DependencyServiceResolutionResult<IGradleTextTreeRow>> dependenciesListResults)
    {
        var results = new List<DependencyResolutionResult>();

        foreach (var (dependenciesList, isPartialResult, manifestFileRelativePath) in dependenciesListResults)
        {
            try
            {
                // The service holds one resolution at a time, so it must be reset and re-described
                // for each manifest before the tree is fed in.
                _dependencyResolutionService.ResetDependencyResolution();
                _dependencyResolutionService.SetPackageManagerFile(manifestFileRelativePath);
                _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Gradle);
                var status = isPartialResult ? DependencyResolverStatus.PartialResults : DependencyResolverStatus.FullResults;
                _dependencyResolutionService.SetDependencyResolverStatus(status);

                // Fills the shared service from the text tree rows; EndDependencyResolution below
                // turns that state into a result.
                TextTreeDependencyResolver<IGradleTextTreeRow>.ResolveTreeDependencies(dependenciesList, _dependencyResolutionService);

                results.Add(EndDependencyResolution());
            }
            catch (Exception e)
            {
                _logger.Warning(
                    $"GradleDependencyResolver failed to build dependency tree for: {manifestFileRelativePath}.", e);
                _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
                _dependencyResolutionService.SetMessage($"GradleDependencyResolver failed - {e.Message}");
                results.Add(EndDependencyResolution());
            }
        }

        return results;
    }

    /// <summary>
    /// isFallback stops recursion. TryToFallback calls back in with true, and the exception filter
    /// is then false, so a second failure propagates instead of starting another fallback.
    /// </summary>
    private async Task<IEnumerable<DependencyResolutionResult>> GenerateDependencyTree(string projectDirectory, string workingDirectory,
        string relativeFilePath, bool ignoreFailedPackages, bool useGradleWrapper, string mainGradle,
        IEnumerable<GradleModule> modules, Dictionary<string, string> originalContentOfFiles, bool isFallback = false)
    {
        try
        {
            // The last argument marks the timing as the normal flow; the fallback call below
            // passes true.
            return await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(() => // Runs the normal (not fallback) scan flow for Gradle
                TryNormalFlow(workingDirectory, ignoreFailedPackages, useGradleWrapper, mainGradle, modules),
                "DependencyResolver", relativeFilePath, ResolvingModuleType.Gradle.ToString(), false);
        }
        catch (PackageManagerException e) when (_scanArguments.ShouldResolvePartialResults && !isFallback) // Try to run fallback flow
        {
            _logger.Info("GradleDependencyResolver failed while trying to resolve dependencies in standard way, working with fallback logic", e);
            return await _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(async () =>
            {
                return await TryToFallback(projectDirectory, workingDirectory, relativeFilePath, ignoreFailedPackages, useGradleWrapper, mainGradle, modules, originalContentOfFiles);
            }, "DependencyResolver", relativeFilePath, ResolvingModuleType.Gradle.ToString(), true);
        }
    }

    /// <summary>
    /// The root project's result is filed under mainGradle. Modules follow one at a time, in the
    /// given order, each filed under its own ManifestFile.
    /// </summary>
    private async Task<IEnumerable<DependencyResolutionResult>> TryNormalFlow(string workingDirectory, bool ignoreFailedPackages,
        bool useGradleWrapper, string mainGradle, IEnumerable<GradleModule> modules)
    {
        var results = new List<DependencyServiceResolutionResult<IGradleTextTreeRow>>();
        var modulesResult = await _gradleService.ResolveDependencies(workingDirectory, ignoreFailedPackages, useGradleWrapper);
        var (gradleProjectDependencies, isGradleProjectPartialResults) = modulesResult;

        results.Add(new DependencyServiceResolutionResult<IGradleTextTreeRow>
        {
            Dependencies = gradleProjectDependencies,
            IsPartialResult = isGradleProjectPartialResults,
            ManifestFileRelativePath = mainGradle
        });

        foreach (var module in modules)
        {
            var (moduleDependencies, isModulePartialResults) =
                await _gradleService.ResolveModuleDependencies(workingDirectory, module.Name,
                    ignoreFailedPackages, useGradleWrapper);
            // An empty or null module result is only logged; it is still added and later produces
            // a result of its own.
            if (moduleDependencies.IsNullOrEmpty())
            {
                _logger.Info($"Resolved 0 dependencies for module {module.Name}");
            }

            results.Add(new DependencyServiceResolutionResult<IGradleTextTreeRow>
            {
                Dependencies = moduleDependencies,
                IsPartialResult = isModulePartialResults,
                ManifestFileRelativePath = module.ManifestFile
            });
        }

        return PopulateDependencyResolutionService(results); // Output of normal Gradle scan (used with "DependencyResolver" flow)
    }

    /// <summary>
    /// Saves module manifests and gradle.properties before the fallback generators run. Whatever
    /// happens, the finally block writes every saved text back, including the build file saved at
    /// the start.
    /// </summary>
    private async Task<IEnumerable<DependencyResolutionResult>> TryToFallback(string projectDirectory, string workingDirectory,
        string relativeFilePath, bool ignoreFailedPackages, bool useGradleWrapper, string mainGradle,
        IEnumerable<GradleModule> modules, Dictionary<string, string> originalContentOfFiles)
    {
        try
        {
            await KeepModuleFiles(originalContentOfFiles, projectDirectory, modules);
            await KeepPropertiesFile(originalContentOfFiles, projectDirectory);

            var results = new List<DependencyResolutionResult>();
            // The Maven route is taken only when its feature flag is on and the project is not
            // detected as Android; otherwise the Gradle fallback project is used.
            if (_featureFlags.MavenTemplateEnabled && !await _fallbackService.IsAndroidProject(workingDirectory))
            {
                await _fallbackService.GenerateFallbackMaven(projectDirectory, workingDirectory, modules); // Generates fallback for: maven project
                var mainProject = await GetMavenApiResults(workingDirectory, mainGradle);
                results.Add(mainProject);                                                                        // Runs the fallback for maven project

                foreach (var module in modules)
                {
                    // Module folders are built from projectDirectory, while the main project uses
                    // workingDirectory. For example, a ManifestFile of "app/build.gradle" gives
                    // projectDirectory/app. A manifest with no folder part falls back to
                    // projectDirectory itself.
                    string modulePath = _fileSystem.Path.Combine(projectDirectory, _fileSystem.Path.GetDirectoryName(module.ManifestFile) ?? string.Empty);
                    var subModule = await GetMavenApiResults(modulePath, module.ManifestFile);                  // Runs the fallback for maven modules
                    results.Add(subModule);
                }
            }
            else
            {
                await _fallbackService.GenerateFallbackProject(projectDirectory, workingDirectory, modules);      // Generates fallback for: gradle project
                // The rerun goes through the normal Gradle flow once more, with isFallback set.
                // Every result is then forced to PartialResults, because the fallback project
                // differs from the user's build.
                results = (await GenerateDependencyTree(projectDirectory, workingDirectory, relativeFilePath, ignoreFailedPackages, useGradleWrapper, mainGradle, modules, originalContentOfFiles, true)).ToList(); // Runs the fallback for gradle project
                results.ForEach(x => x.DependencyResolverStatus = DependencyResolverStatus.PartialResults);
            }

            return results;
        }
        finally
        {
            // The writes run in parallel, one per saved path. Paths are unique because they are
            // dictionary keys.
            var parallelTasks = new List<Task>();

            foreach (var (filePath, content) in originalContentOfFiles)
            {
                parallelTasks.Add(_fileSystem.WriteFileAsync(filePath, content, _cancellationToken));
            }

            // If a write fails, the exception from this await replaces any result or exception
            // from the try block.
            await Task.WhenAll(parallelTasks);
        }
    }

    private async Task<DependencyResolutionResult> GetMavenApiResults(string workingDirectory, string manifest)
    {
        // Only the first result of the Maven API reply is used; an empty reply makes First throw.
        var mavenApiResults = (await _mediator.Send(new NativeMavenApiRequest(workingDirectory, ResolvingModuleType.Gradle), _cancellationToken)).First();
        SetDependencyResolutionProperties(mavenApiResults, manifest);
        return mavenApiResults;
    }

    /// <summary>
    /// Overwrites whatever the Maven API reported, so each fallback result is marked partial and
    /// attributed to the Gradle manifest instead.
    /// </summary>
    private static void SetDependencyResolutionProperties(DependencyResolutionResult result, string manifestFile)
    {
        result.DependencyResolverStatus = DependencyResolverStatus.PartialResults;
        result.PackageManagerFile = manifestFile;
        result.ResolvingModuleType = ResolvingModuleType.Gradle;
    }

    /// <summary>
    /// If the preprocessor returns null or empty text, the file on disk is left unchanged rather
    /// than emptied.
    /// </summary>
    private async Task ChangeTasksToUseDoLast(string path, string fileContent)
    {
        fileContent = _deprecatedMethodsPreProcessor.PreProcess(fileContent);

        if (!fileContent.IsNullOrEmpty())
        {
            await _fileSystem.WriteFileAsync(path, fileContent, _cancellationToken);
        }
    }

    private async Task KeepModuleFiles(IDictionary<string, string> originalFiles, string projectDirectory, IEnumerable<GradleModule> modules)
    {
        // Distinct makes a manifest shared by several modules be read only once; without it,
        // ToDictionary would throw on the duplicate path.
        Dictionary<string, Task<string>> parallelTasks = modules
            .Select(module => _fileSystem.Path.Combine(projectDirectory, module.ManifestFile))
            .Distinct()
            .ToDictionary(filePath => filePath, filePath => _fileSystem.ReadFileAsync(filePath, _logger, _cancellationToken));

        await Task.WhenAll(parallelTasks.Select(x => x.Value));

        // Reading Result cannot block here, because every read has already completed in the
        // WhenAll above.
        parallelTasks.ForEach(t =>
        {
            originalFiles.Add(t.Key, t.Value.Result);
        });
    }

    /// <summary>
    /// Saved only if it exists, so the restore step never creates a gradle.properties that was not
    /// there before.
    /// </summary>
    private async Task KeepPropertiesFile(IDictionary<string, string> originalFiles, string projectDirectory)
    {
        var filePath = _fileSystem.Path.Combine(projectDirectory, "gradle.properties");

        if (_fileSystem.File.Exists(filePath))
        {
            originalFiles.Add(filePath, await _fileSystem.ReadFileAsync(filePath, _logger, _cancellationToken));
        }
    }

    /// <summary>
    /// With a null or empty path, or a missing file, nothing is saved and the build file is not
    /// preprocessed.
    /// </summary>
    private async Task KeepBuildFile(IDictionary<string, string> originalFiles, string fullFilePath)
    {
        if (!string.IsNullOrEmpty(fullFilePath) && _fileSystem.File.Exists(fullFilePath))
        {
            originalFiles.Add(fullFilePath, await _fileSystem.ReadFileAsync(fullFilePath, _logger, _cancellationToken));
        }
    }

    /// <summary>
    /// The scan argument picks which tree format the service builds its result in; both calls close
    /// the current resolution.
    /// </summary>
    private DependencyResolutionResult EndDependencyResolution()
    {
        return _scanArguments.ShouldUseNewTreeStructure ? _dependencyResolutionService.EndDependencyResolution() : _dependencyResolutionService.EndDependencyResolutionOldTree();
    }
}
