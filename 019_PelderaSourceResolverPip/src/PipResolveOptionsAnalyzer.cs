/*
 * Builds the per-file resolution configuration for a pip scan and times the whole run under a Pip
 * package-manager metric. Requirements-style files are picked by a built-in pattern plus any extra
 * patterns configured under "pip", and "-r" lines inside them are followed to pull in referenced
 * files that stay inside the base directory. Setuptools-style files are picked by their own
 * pattern, and some are skipped or flagged as ignored. Each registered file gets a resolver name,
 * an ignore flag and the Python versions to try, taken from the scan's path-to-version mapping.
 * Finally the chosen paths are stored as manifest files under the scan id.
 */
using System.IO.Abstractions;
using Autofac.Features.Indexed;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreManifestFiles;

namespace Peldera.SourceResolver.Pip;

internal sealed class PipResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    /// <summary>
    /// Marks the scan root in the Python-version mapping keys; GetParentDirectoryNameInConfig
    /// returns it in place of an empty parent.
    /// </summary>
    public const string RootConfigProjectPath = ".";
    public const string ProjectPathConfigWildCard = "*";
    /// <summary>
    /// Only a line whose first space-separated token is exactly this is treated as a reference to
    /// another requirements file.
    /// </summary>
    private const string PipRecursiveFileOption = "-r";
    private readonly IFileSystem _fileSystem;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IScanArguments _scanArguments;
    private readonly IStoreManifestFiles _storeManifestFiles;
    private readonly CancellationToken _cancellationToken;
    private readonly IExtendedLogger _logger;

    public PipResolveOptionsAnalyzer(
        IFileSystem fileSystem,
        IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider,
        IStoreManifestFiles storeManifestFiles,
        IExtendedLogger logger,
        ICancellationTokenProvider cancellationTokenProvider)
    {
        _fileSystem = fileSystem;
        _executionTimeCollector = executionTimeCollector;
        // Scan arguments and the cancellation token are read once here and reused for every call.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _storeManifestFiles = storeManifestFiles;
        _logger = logger;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var metric = new Dictionary<string, string> { { "PackageManager", ResolvingModuleType.Pip.ToString() } };
        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(() => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory), "ResolveOptionsAnalyzerPM", metric);
    }

    private async Task<DependencyResolutionConfiguration> GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        DependencyResolutionConfiguration config = new();
        // Requirements files are registered before setuptools files; both write into the same
        // config, and their paths are then stored together as this scan's manifest files.
        var requirementsFilesRelativePaths = await GenerateRequirementsResolveOptions(config, relativeFilePaths, _scanArguments, baseDirectory);
        var setupToolsFilesRelativePaths = await GenerateSetupToolsResolveOptions(config, relativeFilePaths, _scanArguments, baseDirectory);
        var allFiles = requirementsFilesRelativePaths.Concat(setupToolsFilesRelativePaths);
        // The stored list also holds setuptools files that were skipped or flagged as ignored,
        // because GenerateSetupToolsResolveOptions returns every matched path.
        await _storeManifestFiles.Store(baseDirectory, _scanArguments.ScanId.ToString(), allFiles);
        return config;
    }

    private async Task<IEnumerable<string>> GenerateRequirementsResolveOptions(DependencyResolutionConfiguration config,
        IEnumerable<string> relativeFilePaths, IScanArguments scanArguments, string baseDirectory)
    {
        ScanFilePattern scanFilePattern = new();
        scanFilePattern.AppendPatterns(PipResolutionConfiguration.PipRequirementsScanPattern);
        var packageManagerType = ResolvingModuleType.Pip.ToString().ToLower();
        if (scanArguments.AdditionalManifestPatterns.TryGetValue(packageManagerType, out var value))
        {
            // Extra patterns configured under the lowercased "pip" key are joined with commas into
            // one pattern, which is appended to the built-in requirements pattern.
            scanFilePattern.AppendPatterns(new ScanFilePattern(string.Join(",", value)));
        }
        // This is a deferred query: it is re-run each time it is enumerated, including by the
        // Contains and Concat calls below.
        var matchingFiles = relativeFilePaths.Where(p => scanFilePattern.IsMatchingAnyPattern(p));
        List<string> referencedFiles = new();
        foreach (var fileRelativePath in matchingFiles)
        {
            AddToDependencyResolutionConfiguration(fileRelativePath, false, scanArguments, config);
            // Each matched file gets its own reference walk, so the same referenced file can come
            // back from several walks.
            referencedFiles.AddRange(await CheckForReferencedFiles(fileRelativePath, baseDirectory));
        }
        // Drops duplicates and any referenced file that was also matched directly, so no path is
        // registered twice.
        referencedFiles = referencedFiles.Distinct().Where(f => !matchingFiles.Contains(f)).ToList();
        foreach (var fileRelativePath in referencedFiles)
        {
            AddToDependencyResolutionConfiguration(fileRelativePath, false, scanArguments, config);
        }

        return matchingFiles.Concat(referencedFiles);
    }

    private async Task<IEnumerable<string>> GenerateSetupToolsResolveOptions(DependencyResolutionConfiguration config,
        IEnumerable<string> relativeFilePaths, IScanArguments scanArguments, string baseDirectory)
    {
        var matchingFiles = relativeFilePaths.Where(p => PipResolutionConfiguration.PipSetupToolsScanPattern.IsMatchingAnyPattern(p));
        foreach (var relativeFilePath in matchingFiles)
        {
            var shouldBeIgnored = false;
            // A pyproject.toml that has a line beginning with [tool.poetry] after trimming is not
            // registered at all.
            if (relativeFilePath.EndsWith("pyproject.toml", StringComparison.InvariantCultureIgnoreCase))
            {
                var fileFullPath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
                if (!string
                        .IsNullOrEmpty(
                            (await _fileSystem.ReadFileAsync(fileFullPath, _logger, _cancellationToken))
                            .Split(new[] { "\r\n", "\n", Environment.NewLine },
                                StringSplitOptions.RemoveEmptyEntries)
                            .ToList()
                            .FirstOrDefault(s => s.Trim().StartsWith("[tool.poetry]"))))
                {
                    continue;
                }
            }
            else if (relativeFilePath.EndsWith("setup.py", StringComparison.InvariantCultureIgnoreCase))
            {
                // A setup.py is registered but flagged ignored when a pyproject.toml at the same
                // relative location is among the matched files, even one skipped above for being a
                // poetry file.
                shouldBeIgnored = matchingFiles.Contains(relativeFilePath.Replace("setup.py", "pyproject.toml"));
            }
            else if (relativeFilePath.EndsWith("setup.cfg", StringComparison.InvariantCultureIgnoreCase))
            {
                // A setup.cfg is always registered with the ignore flag set.
                shouldBeIgnored = true;
            }

            AddToDependencyResolutionConfiguration(relativeFilePath, shouldBeIgnored, scanArguments, config, nameof(PipSetupToolsDependencyResolver));
        }

        return matchingFiles;
    }

    private bool FindWildCardConfig(string configProjectPath,
        IReadOnlyDictionary<string, PythonVersion> projectRelativePathsToPythonVersionsMapping, out PythonVersion configuredValue)
    {
        configuredValue = PythonVersion.V3;
        // The loop ends because GetParentDirectoryNameInConfig returns "." once no separator is
        // left.
        while (configProjectPath != RootConfigProjectPath)
        {
            if (projectRelativePathsToPythonVersionsMapping.TryGetValue(configProjectPath + $"/{ProjectPathConfigWildCard}", out var wildCardValue))
            {
                configuredValue = wildCardValue;
                return true;
            }

            configProjectPath = GetParentDirectoryNameInConfig(configProjectPath);
        }

        if (configProjectPath == RootConfigProjectPath && projectRelativePathsToPythonVersionsMapping.TryGetValue(ProjectPathConfigWildCard, out var rootWildCardValue))
        {
            configuredValue = rootWildCardValue;
            return true;
        }

        //Not found wildcard config
        return false;
    }

    /// <summary>
    /// Cuts at the last platform directory separator: "src/req.txt" gives "src", while "req.txt"
    /// and "/req.txt" both give ".".
    /// </summary>
    private string GetParentDirectoryNameInConfig(string path)
    {
        var slashIndex = path.LastIndexOf(_fileSystem.Path.DirectorySeparatorChar);
        var parentPath = slashIndex < 0 ? string.Empty : path.Substring(0, slashIndex);
        if (string.IsNullOrEmpty(parentPath))
            parentPath = RootConfigProjectPath;

        return parentPath;
    }

    private void AddToDependencyResolutionConfiguration(string path, bool shouldBeIgnored, IScanArguments scanArguments, DependencyResolutionConfiguration config, string dependencyResolver = nameof(PipRequirementsDependencyResolver))
    {
        IEnumerable<PythonVersion> configuredPythonVersions = GetConfiguredPythonVersions(path, scanArguments);
        config.FileResolveConfigurations.Add(path, new PipResolveOptions(dependencyResolver, shouldBeIgnored) { VersionsByPriority = configuredPythonVersions });
    }

    private IEnumerable<PythonVersion> GetConfiguredPythonVersions(string path, IScanArguments scanArguments)
    {
        var versionsByPriority = PipResolveOptions.DefaultVersionsByPriority;

        var parentDirectoryPath = GetParentDirectoryNameInConfig(path);
        var configuredValueFound = scanArguments.ProjectRelativePathsToPythonVersionsMapping.TryGetValue(parentDirectoryPath, out var configuredValue)
                                   || FindWildCardConfig(parentDirectoryPath, scanArguments.ProjectRelativePathsToPythonVersionsMapping, out configuredValue);

        return configuredValueFound ? [configuredValue] : versionsByPriority;
    }

    //Pip requirements can point to another requirements file which should also be applied
    private async Task<ICollection<string>> CheckForReferencedFiles(string relativeFilePath, string baseDirectory, ICollection<string>? referencedFileCollection = null)
    {
        ICollection<string> referencedFiles = referencedFileCollection ?? new List<string>();
        var filePath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);
        var fileLines = (await _fileSystem.ReadFileAsync(filePath, _logger, _cancellationToken))
            .Split(new[] { "\r\n", "\n", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();
        foreach (var fileLine in fileLines)
        {
            // Splits on spaces only, so "-r" must be followed by a space; tabs or "-rfile" are not
            // recognized, and tokens after the path are ignored.
            var lineContent = fileLine.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            if (lineContent.Length > 1 && PipRecursiveFileOption.Equals(lineContent[0]))
            {
                var parentDirectory = GetParentDirectoryNameInConfig(relativeFilePath);
                // References that resolve outside the base directory are skipped and never read.
                if (!IsWithinBaseDirectory(parentDirectory, lineContent[1], baseDirectory))
                {
                    continue;
                }

                var referencedFilePath = GetRelativePath(parentDirectory, lineContent[1], baseDirectory);
                if (referencedFiles.Contains(referencedFilePath))
                {
                    continue;
                }

                referencedFiles.Add(referencedFilePath);
                referencedFiles = await CheckForReferencedFiles(referencedFilePath, baseDirectory, referencedFiles);
            }
        }

        return referencedFiles;
    }

    /// <summary>
    /// Normalizes both paths and rejects a result that climbs out of the base (".." or "../...") or
    /// is rooted, which happens when the two share no root. Example: with base "/repo", a file in
    /// "app" and reference "../../x.txt", the path resolves to "/x.txt" and the relative path is
    /// "../x.txt", so the result is false.
    /// </summary>
    private bool IsWithinBaseDirectory(string parentDirectoryNameInConfig, string referencedFilePath, string baseDirectory)
    {
        var baseFullPath = _fileSystem.Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? RootConfigProjectPath : baseDirectory);
        var fullPath = _fileSystem.Path.GetFullPath(_fileSystem.Path.Combine(baseDirectory, parentDirectoryNameInConfig, referencedFilePath));
        var relativeToBase = _fileSystem.Path.GetRelativePath(baseFullPath, fullPath);
        return relativeToBase != ".."
               && !relativeToBase.StartsWith(".." + _fileSystem.Path.DirectorySeparatorChar)
               && !relativeToBase.StartsWith(".." + _fileSystem.Path.AltDirectorySeparatorChar)
               && !_fileSystem.Path.IsPathRooted(relativeToBase);
    }

    /// <summary>
    /// Example: for file "app/req.txt" with "-r ./common.txt" this yields "app/common.txt",
    /// normalized and using the platform separator; this form is what gets registered and read
    /// next.
    /// </summary>
    private string GetRelativePath(string parentDirectoryNameInConfig, string referencedFilePath, string baseDirectory)
    {
        // Makes the path relative to the full path of the base directory.
        var baseFullPath = _fileSystem.Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? RootConfigProjectPath : baseDirectory);
        return _fileSystem.Path.GetRelativePath(baseFullPath, _fileSystem.Path.GetFullPath(_fileSystem.Path.Combine(baseDirectory, parentDirectoryNameInConfig, referencedFilePath)));
    }
}
