/*
 * Builds the per-file resolve configuration for an npm scan and times the whole run as a
 * package-manager metric. package.json paths are processed shortest first from a shrinking working
 * list. Unity package folders and yarn workspace children go to IgnoreFiles. Each remaining
 * manifest gets NpmResolveOptions derived from lock files, npm config queries, lerna.json,
 * workspaces and scan arguments. A failure on one manifest is logged and only that manifest is
 * dropped. Afterwards every package-lock.json and npm-shrinkwrap.json gets plain NPM options. The
 * original manifest list plus the lock files are then handed to the manifest store.
 */
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Npm.Services;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.PackageJson;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.Services;
using Peldera.SourceResolver.PackageManagersDomain.StoreManifestFiles;
using Newtonsoft.Json;
using IFileSystem = System.IO.Abstractions.IFileSystem;

namespace Peldera.SourceResolver.Npm;

public sealed class NpmResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private const string LernaJsonFileName = "lerna.json";
    private const string YarnLockFileName = "yarn.lock";
    private const string UnityManifestFileName = "manifest.json";
    private readonly INpmCommandExecutor _npmCommandExecutor;
    private readonly IConfigurationFileProvider _configurationFileProvider;
    private readonly IJsonFileParser _jsonFileParser;
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IScanArguments _scanArguments;
    private readonly IStoreManifestFiles _storeManifestFiles;

    public NpmResolveOptionsAnalyzer(INpmCommandExecutor npmCommandExecutor,
        IConfigurationFileProvider configurationFileProvider,
        IJsonFileParser jsonFileParser,
        IFileSystem fileSystem,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider,
        IStoreManifestFiles storeManifestFiles)
    {
        _npmCommandExecutor = npmCommandExecutor;
        // Scan arguments are read once here and reused for every later call on this instance.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _configurationFileProvider = configurationFileProvider;
        _jsonFileParser = jsonFileParser;
        _fileSystem = fileSystem;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _storeManifestFiles = storeManifestFiles;
    }

    /// <inheritdoc cref="IResolveOptionsAnalyzer.GenerateResolveOptions"/>
    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        // The tag labels the timing metric with the npm module type.
        var tags = new Dictionary<string, string> { { "PackageManager", ResolvingModuleType.Npm.ToString() } };
        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(
            () => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory), "ResolveOptionsAnalyzerPM",
            tags);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var configuration = new DependencyResolutionConfiguration();
        // The same .npmrc path is passed into every NpmResolveOptions created below.
        var npmConfigurationFilePath = _configurationFileProvider.GetConfigurationFilePath(baseDirectory, ".npmrc");
        var currentPackageJson = string.Empty;
        // manifestFiles stays complete for storing at the end, while packageJsons is a copy that
        // shrinks as entries are handled or ignored.
        var manifestFiles = relativeFilePaths
            .Where(path => _fileSystem.Path.GetFileName(path).ToLower().EqualsIgnoreCase("package.json"))
            .OrderBy(s => s.Length).ToList();

        var packageJsons = manifestFiles.ToList();
        while (packageJsons.Any())
        {
            try
            {
                // Assigned first, so that both catch blocks remove and report the manifest that
                // actually failed.
                currentPackageJson = packageJsons.First();
                var workingDirectory = _fileSystem.Path.Combine(baseDirectory, _fileSystem.Path.GetDirectoryName(currentPackageJson) ?? string.Empty);
                if (ExistsUnityManifestOnParentFolder(workingDirectory))
                {
                    var json = currentPackageJson;
                    var nonProcessedModules = packageJsons.Where(s => PathUtil.IsSameOrUnderDirectory(_fileSystem.Path, GetGrandParent(s), GetGrandParent(json))).ToList();
                    // The Unity manifest itself is part of this set, so nothing under the Unity
                    // packages grandparent receives resolve options.
                    configuration.IgnoreFiles.AddRange(nonProcessedModules);
                    foreach (var package in nonProcessedModules)
                    {
                        packageJsons.Remove(package);
                    }
                    continue;
                }

                // Built relative to the manifest, for example "app/package.json" gives
                // "app/lerna.json". It is then matched against the input paths ignoring case, not
                // against the disk.
                var potentialLernaConfigPath = _fileSystem.Path.Combine(_fileSystem.Path.GetDirectoryName(currentPackageJson) ?? string.Empty, LernaJsonFileName);
                var shouldResolveFile = ShouldResolveFile(baseDirectory, currentPackageJson);
                var packageLockOnlyNotAllowed = false;
                var isWorkingDirectoryPackageLockFolder = false;
                var packageLockFolder = string.Empty;
                // npm commands run only for manifests not claimed by yarn. Otherwise
                // packageLockFolder stays empty and both flags stay false.
                if (shouldResolveFile)
                {
                    packageLockOnlyNotAllowed = await IsPackageLockOnlyNotAllowed(workingDirectory);
                    packageLockFolder = await _npmCommandExecutor.GetPackageLockFolder("npm", workingDirectory);
                    // A plain ordinal string comparison, so a difference in case or a trailing
                    // separator makes it false.
                    isWorkingDirectoryPackageLockFolder = packageLockFolder == workingDirectory;
                }

                var isLerna = relativeFilePaths.Any(s => potentialLernaConfigPath.EqualsIgnoreCase(s));
                // Hoisting is used only for a lerna root, and only when the scan arguments request
                // it.
                var useLernaHoist = isLerna && _scanArguments.ShouldUseHoistFlagWhenUseLerna;
                // Invalid JSON throws InvalidFileException here, before the Add below, so that
                // manifest gets no options and only the first catch runs.
                var hasWorkspaces = ExistsWorkspaces(_fileSystem.Path.Combine(baseDirectory, currentPackageJson));
                configuration.FileResolveConfigurations.Add(currentPackageJson,
                    new NpmResolveOptions(isLerna, useLernaHoist, hasWorkspaces, packageLockFolder, packageLockOnlyNotAllowed, isWorkingDirectoryPackageLockFolder, npmConfigurationFilePath));

                // Removed only after its options are added, so a later failure in the ignore step
                // finds it already gone.
                packageJsons.Remove(currentPackageJson);

                // A workspace root with yarn.lock resolves its nested packages itself (yarn).
                // Manifests under its folder are therefore ignored instead of being resolved twice.
                // The packages of a lerna root are listed by no command of the root, so each is
                // resolved as its own manifest.
                var shouldIgnorePackages = hasWorkspaces && ExistsYarnLockInDirectory(workingDirectory);
                if (shouldIgnorePackages)
                {
                    // The match is on whole directory names, so a root at "a" captures
                    // "a/b/package.json" but not "ab/package.json". An empty root directory captures every remaining
                    // manifest.
                    var nonProcessedModules = packageJsons.Where(s => !s.EqualsIgnoreCase(currentPackageJson))
                        .Where(s => PathUtil.IsSameOrUnderDirectory(_fileSystem.Path, _fileSystem.Path.GetDirectoryName(s) ?? string.Empty, _fileSystem.Path.GetDirectoryName(currentPackageJson) ?? string.Empty))
                        .ToList();

                    configuration.IgnoreFiles.AddRange(nonProcessedModules);
                    foreach (var package in nonProcessedModules)
                    {
                        packageJsons.Remove(package);
                    }
                }
            }
            catch (InvalidFileException ex)
            {
                // Removing the failed entry keeps the loop moving; without it, First() would
                // return the same manifest forever.
                packageJsons.Remove(currentPackageJson);
                _logger.PackageManagerFailed(ResolvingModuleType.Npm.ToString(), nameof(NpmResolveOptionsAnalyzer), nameof(GenerateResolveOptionsAnalyzer), $"Invalid file {currentPackageJson}",
                    ex);
            }
            catch (Exception ex)
            {
                // log only, and still continue.
                packageJsons.Remove(currentPackageJson);
                // Any other failure, including failed npm commands, is treated the same way: the
                // manifest is dropped, logged, and the rest are still processed.
                _logger.PackageManagerFailed(ResolvingModuleType.Npm.ToString(), nameof(NpmResolveOptionsAnalyzer), nameof(GenerateResolveOptionsAnalyzer),
                    $"Fail to add {currentPackageJson} to resolution", ex);
            }
        }

        // Lock files are collected from the full input, whether or not their package.json was
        // ignored or failed.
        var packageLockFiles = relativeFilePaths.Where(path =>
            _fileSystem.Path.GetFileName(path).ToLower().EqualsIgnoreCase("package-lock.json")
            || _fileSystem.Path.GetFileName(path).ToLower().EqualsIgnoreCase("npm-shrinkwrap.json")).ToList();

        foreach (var packageLockJson in packageLockFiles)
        {
            // They get generic NPM options rather than NpmResolveOptions, so none of the lerna or
            // workspace flags apply to them.
            configuration.FileResolveConfigurations.Add(packageLockJson, new ResolveOptions(DependencyType.NPM, nameof(NpmDependencyResolver)));
        }

        // Ignored and failed manifests are still stored, because this uses manifestFiles and not
        // the emptied working list.
        var manifestsFilesDependencies = manifestFiles.Concat(packageLockFiles);
        await _storeManifestFiles.Store(baseDirectory, _scanArguments.ScanId.ToString(), manifestsFilesDependencies, new ScanFilePattern(".npmrc"));

        return configuration;
    }

    private string GetGrandParent(string path)
    {
        return _fileSystem.Path.GetDirectoryName(_fileSystem.Path.GetDirectoryName(path) ?? string.Empty) ?? string.Empty;
    }

    /// <summary>
    /// True only when partial results are not requested and npm reports the package-lock config as
    /// not set.
    /// </summary>
    private async Task<bool> IsPackageLockOnlyNotAllowed(string workingDirectory)
    {
        var isScaResolver = !_scanArguments.ShouldResolvePartialResults;
        var isPackageLockConfigSet = await _npmCommandExecutor.GetPackageLockConfigValue("npm", workingDirectory);
        return isScaResolver && !isPackageLockConfigSet;
    }

    /// <summary>
    /// True only when the parsed package.json has a non-null Workspaces value. JSON errors are
    /// rethrown as InvalidFileException so the caller's first catch handles them.
    /// </summary>
    private bool ExistsWorkspaces(string packageJsonPath)
    {
        try
        {
            var packageJson = _jsonFileParser.Parse<PackageJsonDto>(packageJsonPath);
            return packageJson?.Workspaces != null;
        }
        catch (JsonException e)
        {
            throw new InvalidFileException($"File {packageJsonPath} is not a valid Json", ResolvingModuleType.Npm, string.Empty,
                $"File {packageJsonPath} could not be deserialized as a dynamic json", e.ToString());
        }
    }

    /// <summary>
    /// True when the directory's parent folder is named "packages", in any case, and holds a
    /// manifest.json.
    /// </summary>
    private bool ExistsUnityManifestOnParentFolder(string pathDirectory)
    {
        var parentDirectory = _fileSystem.Path.GetDirectoryName(pathDirectory) ?? string.Empty;
        return _fileSystem.Path.GetFileName(parentDirectory).EqualsIgnoreCase("packages") && _fileSystem.File.Exists(_fileSystem.Path.Combine(parentDirectory, UnityManifestFileName));
    }

    /// <summary>
    /// Same truth table as the environment analyzer: a package-lock or shrinkwrap file wins;
    /// otherwise a yarn.lock excludes the manifest.
    /// </summary>
    private bool ShouldResolveFile(string baseDirectory, string relativeFilePath)
    {
        var fullPath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
        return _fileSystem.DoesFileExistInSameFolder(fullPath, "package-lock.json")
               || _fileSystem.DoesFileExistInSameFolder(fullPath, "npm-shrinkwrap.json")
               || !_fileSystem.DoesFileExistInSameFolder(fullPath, YarnLockFileName);
    }

    /// <summary>
    /// Checks the working directory itself. A workspace root with yarn.lock is still resolved above
    /// when it also has a package-lock file, but its children are ignored.
    /// </summary>
    private bool ExistsYarnLockInDirectory(string pathDirectory)
    {
        return _fileSystem.File.Exists(_fileSystem.Path.Combine(pathDirectory, YarnLockFileName));
    }
}
