/*
 * Builds the Gradle dependency-resolution configuration for a scan. It finds every build.gradle
 * and build.gradle.kts among the given relative paths, then repeatedly picks a root build file and
 * asks the ordered project builders for that root's included and excluded modules. It records one
 * GradleResolveOptions per root. Module manifest files are added to the ignore list and also
 * dropped from the pending roots, so a submodule's build file is not resolved again as its own
 * root. The whole pass is timed under a Gradle tag. Afterwards the build files, plus the settings,
 * properties and wrapper files, are stored for the scan id.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Gradle.Models;
using Peldera.SourceResolver.Gradle.ProjectBuilder;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreManifestFiles;

namespace Peldera.SourceResolver.Gradle;

public sealed class GradleResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private readonly IExtendedLogger _logger;
    private readonly IEnumerable<IProjectBuilder> _projectBuilders;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IStoreManifestFiles _storeManifestFiles;
    private readonly IFileSystem _fileSystem;
    private readonly GradleWrapperUtil _util;
    private readonly IScanArguments _scanArguments;

    public GradleResolveOptionsAnalyzer(IExtendedLogger logger, IEnumerable<IProjectBuilder> projectBuilder, IExecutionTimeCollector executionTimeCollector, IStoreManifestFiles storeManifestFiles, IFileSystem fileSystem, IScanArgumentsProvider scanArgumentsProvider)
    {
        _logger = logger;
        // Builders are sorted by Order, so GetGradleResolveConfigurationForSingleFile tries them
        // in ascending Order and keeps the first one that returns a project.
        _projectBuilders = projectBuilder.OrderBy(x => x.Order);
        _executionTimeCollector = executionTimeCollector;
        _storeManifestFiles = storeManifestFiles;
        _fileSystem = fileSystem;
        _util = new GradleWrapperUtil(_fileSystem);
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var tags = new Dictionary<string, string>
        {
            { "PackageManager", ResolvingModuleType.Gradle.ToString() }
        };
        // The real work runs in GenerateResolveOptionsAnalyzer inside the collector, so its
        // duration is recorded as ResolveOptionsAnalyzerPM with the PackageManager tag.
        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(() => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory), "ResolveOptionsAnalyzerPM", tags);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var dependencyResolutionConfiguration = new DependencyResolutionConfiguration();
        // File names are compared lower-cased, so BUILD.GRADLE also counts. Paths stay relative,
        // because they later serve as dictionary keys and are matched against module manifest
        // files.
        var buildGradleFilesRelativePaths = relativeFilePaths.Where(s => _fileSystem.Path.GetFileName(s).ToLower().Equals("build.gradle") || _fileSystem.Path.GetFileName(s).ToLower().Equals("build.gradle.kts")).ToList();
        var scanFilesToStore = new List<string>();
        // This copy is taken before the loop removes entries, so every build file found gets
        // stored, not just the roots.
        scanFilesToStore = scanFilesToStore.Concat(buildGradleFilesRelativePaths).ToList();

        while (buildGradleFilesRelativePaths.Any())
        {
            // Build files with a settings.gradle(.kts) in their own directory come first, since
            // true sorts above false, and ties go to the shortest path. For example, if
            // build.gradle and app/build.gradle both sit next to a settings file, build.gradle
            // wins. A build file with no settings file is picked only when none with one remain.
            var mainGradleBuildPath = buildGradleFilesRelativePaths.OrderByDescending(f => SettingsFileExist(f, relativeFilePaths)).ThenBy(s => s.Length).FirstOrDefault() ?? string.Empty;
            GradleResolveOptions? resolveOptions = null;

            try
            {
                _logger.Debug($"Found main gradle: {mainGradleBuildPath}");
                resolveOptions = await GetGradleResolveConfigurationForSingleFile(relativeFilePaths, mainGradleBuildPath, baseDirectory);

                // Both included and excluded module manifests are ignored, so later resolution
                // does not treat them as separate projects.
                var ignoredFilePaths = resolveOptions.Modules.Select(m => m.ManifestFile).Concat(resolveOptions.NotIncludedModules.Select(m => m.ManifestFile));
                dependencyResolutionConfiguration.IgnoreFiles.AddRange(ignoredFilePaths);

                _logger.Info($"Modules found: {string.Join(", ", resolveOptions.Modules)}");
                resolveOptions.Modules.ForEach(mod => _logger.Info($"Module {mod.Name} included!"));
                resolveOptions.NotIncludedModules.ForEach(mod => _logger.Info($"Module {mod.Name} excluded!"));

                // An existing key is overwritten rather than passed to Add, which would throw on a
                // duplicate key.
                if (!dependencyResolutionConfiguration.FileResolveConfigurations.ContainsKey(mainGradleBuildPath))
                {
                    dependencyResolutionConfiguration.FileResolveConfigurations.Add(mainGradleBuildPath, resolveOptions);
                }
                else
                {
                    dependencyResolutionConfiguration.FileResolveConfigurations[mainGradleBuildPath] = resolveOptions;
                    _logger.Debug($"Replaced resolveOptions for {mainGradleBuildPath}");
                }

                // Removing the root and every module manifest shrinks the pending list, which is
                // what ends the while loop.
                buildGradleFilesRelativePaths.Remove(mainGradleBuildPath);
                foreach (var filePath in ignoredFilePaths)
                {
                    buildGradleFilesRelativePaths.Remove(filePath);
                }
            }
            catch (Exception ex)
            {
                // The root is removed even on failure, so the loop cannot pick it again.
                // resolveOptions is still null when the exception came from the resolution call
                // itself, so its modules are dropped only when a later step failed.
                buildGradleFilesRelativePaths.Remove(mainGradleBuildPath);
                _logger.Warning($"Fail to add {mainGradleBuildPath} to resolution", ex);
                resolveOptions?.Modules.ForEach(m =>
                {
                    _logger.Warning($"Fail to add module: {m.Name} to resolution", ex);
                    buildGradleFilesRelativePaths.Remove(m.ManifestFile);
                });
            }
        }

        var scanFilePattern = new ScanFilePattern(new []
        {
            "settings.gradle", "settings.gradle.kts", "gradle.properties",
            "gradle-wrapper.jar", "gradle-wrapper.properties", "gradlew", "gradlew.bat"
        });
        // Stores the build files collected above, together with files matching these names, under
        // the scan id.
        await _storeManifestFiles.Store(baseDirectory, _scanArguments.ScanId.ToString(), scanFilesToStore, scanFilePattern);
        return dependencyResolutionConfiguration;
    }

    private bool SettingsFileExist(string relativePath, IEnumerable<string> files)
    {
        // A root-level path such as build.gradle has an empty directory, so the settings file must
        // then be exactly settings.gradle or settings.gradle.kts.
        var basePath = _fileSystem.Path.GetDirectoryName(relativePath) ?? string.Empty;
        return GetSettingsGradleFiles(files, basePath).Any();
    }

    private async Task<GradleResolveOptions> GetGradleResolveConfigurationForSingleFile(IEnumerable<string> files, string gradleBuild, string projectDirectory)
    {
        // The wrapper check needs the absolute directory, hence the combine with projectDirectory.
        // basePath stays relative so it can match entries in files.
        var useGradleWrapper = _util.IsWrapperInstalled(_fileSystem.Path.GetDirectoryName(_fileSystem.Path.Combine(projectDirectory, gradleBuild))!);
        var basePath = _fileSystem.Path.GetDirectoryName(gradleBuild) ?? string.Empty;
        // This is null when the directory has no settings file, and the builders receive it as is.
        var settingsFile = GetSettingsGradleFiles(files, basePath).FirstOrDefault();

        var project = Maybe<GradleProject>.None;
        foreach (var projectBuilder in _projectBuilders)
        {
            project = await projectBuilder.GetProjectModules(projectDirectory, basePath, settingsFile, useGradleWrapper);
            if (project.HasValue)
            {
                break;
            }
        }

        // If no builder returned a project, both module lists come out empty instead of failing.
        var modules = project.Map(project => project.IncludedModules).ValueOrDefault(new List<GradleModule>());
        var notIncludedModules = project.Map(project => project.ExcludedModules).ValueOrDefault(new List<GradleModule>());

        return new GradleResolveOptions(useGradleWrapper, gradleBuild, modules, notIncludedModules);
    }

    /// <summary>
    /// Exact string comparison against Path.Combine results, so separators and letter case must
    /// match how the paths appear in files. Groovy and Kotlin names are both accepted, in list
    /// order.
    /// </summary>
    private IEnumerable<string> GetSettingsGradleFiles(IEnumerable<string> files, string basePath) => files.Where(s => s == _fileSystem.Path.Combine(basePath, "settings.gradle") || s == _fileSystem.Path.Combine(basePath, "settings.gradle.kts"));
}
