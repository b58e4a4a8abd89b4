/*
 * Decides, from a list of scanned file paths, which build.xml resolves which ivy.xml, and returns
 * that mapping as a DependencyResolutionConfiguration. GenerateResolveOptions wraps the work in
 * execution-time metric collection. The inner method sorts paths into manifests and build files,
 * registers each build file with a plain IVY resolve option, and then pairs each manifest with a
 * build file through RelateBuildFileToIvyFile. Pairing accepts a build file in the same directory
 * first; otherwise it parses build files for a project basedir, or an ivy:resolve file attribute,
 * that points at the manifest's directory. At the end, every manifest and build file found is
 * handed to IStoreManifestFiles together with an ivysettings* pattern.
 */
using System.IO.Abstractions;
using System.Xml;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.StoreManifestFiles;
using static Peldera.SourceResolver.Ivy.Constants;

namespace Peldera.SourceResolver.Ivy;

public sealed class IvyResolveOptionsAnalyzer : IResolveOptionsAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IScanArguments _scanArguments;
    private readonly IStoreManifestFiles _storeManifestFiles;
    private readonly CancellationToken _cancellationToken;

    public IvyResolveOptionsAnalyzer(
        IFileSystem fileSystem,
        IExtendedLogger logger,
        IExecutionTimeCollector executionTimeCollector,
        IScanArgumentsProvider scanArgumentsProvider,
        IStoreManifestFiles storeManifestFiles,
        ICancellationTokenProvider cancellationTokenProvider)
    {
        _fileSystem = fileSystem;
        _logger = logger;
        _executionTimeCollector = executionTimeCollector;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _storeManifestFiles = storeManifestFiles;
        // The scan-wide token is captured once and passed to every build file read.
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }


    /// <summary>
    /// Tags the timing metric with the Ivy package manager name and delegates the actual work to
    /// GenerateResolveOptionsAnalyzer.
    /// </summary>
    public async Task<DependencyResolutionConfiguration> GenerateResolveOptions(
        IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var extraMetricValues = new Dictionary<string, string>()
        {
            { "PackageManager", ResolvingModuleType.Ivy.ToString() }
        };
        return await _executionTimeCollector.CollectExecutionTimeForPackageManagerAsync(
            () => GenerateResolveOptionsAnalyzer(relativeFilePaths, baseDirectory),
            "ResolveOptionsAnalyzerPM", extraMetricValues);
    }

    private async Task<DependencyResolutionConfiguration>
        GenerateResolveOptionsAnalyzer(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var dependencyResolutionConfiguration = new DependencyResolutionConfiguration();
        var buildFiles = new List<string>();
        var ivyFiles = new List<string>();
        // Only paths whose file name matches ivy.xml or build.xml under EqualsIgnoreCase are
        // collected; every other path is skipped.
        foreach (var relativeFilePath in relativeFilePaths)
        {
            if (_fileSystem.Path.GetFileName(relativeFilePath).EqualsIgnoreCase(ManifestFileName))
            {
                _logger.Debug($"Found {ManifestFileName} file: {relativeFilePath}");
                ivyFiles.Add(relativeFilePath);
            }
            else if (_fileSystem.Path.GetFileName(relativeFilePath).EqualsIgnoreCase(BuildFileName))
            {
                _logger.Debug($"Found {BuildFileName} file: {relativeFilePath}");
                buildFiles.Add(relativeFilePath);
                // Build files are registered before any pairing, so each build.xml gets its own
                // resolve entry even if no ivy.xml is ever linked to it.
                var buildRelativeFile = RemoveBaseDirectory(baseDirectory, relativeFilePath);
                dependencyResolutionConfiguration.FileResolveConfigurations.Add(buildRelativeFile,
                    new ResolveOptions(DependencyType.IVY, "IvyDependencyResolver"));
            }
        }

        // Each manifest is paired on its own against the whole build file list in its original
        // order, so the first matching build file wins.
        foreach (var ivyFileRelativePath in ivyFiles)
        {
            try
            {
                var (ivyFileParentDir, relatedBuildFile) =
                    await RelateBuildFileToIvyFile(baseDirectory, ivyFileRelativePath, buildFiles);
                // A manifest with no resolving build file gets no resolve entry, but it is still
                // passed to the store call below.
                if (relatedBuildFile == null || ivyFileParentDir == null)
                {
                    continue;
                }

                _logger.Debug($"{BuildFileName} file: {relatedBuildFile} resolves {ManifestFileName} file: {ivyFileRelativePath}");

                // Entry keys and stored paths are made relative by RemoveBaseDirectory;
                // IvyResolveOptions records the paired build file and the manifest's directory.
                var relativeIvyFileParentDir = RemoveBaseDirectory(baseDirectory, ivyFileParentDir);
                var relativeBuildFile = RemoveBaseDirectory(baseDirectory, relatedBuildFile);
                var ivyRelativeFile = RemoveBaseDirectory(baseDirectory, ivyFileRelativePath);
                var ivyResolveOptions = new IvyResolveOptions(relativeBuildFile, relativeIvyFileParentDir);

                // A failure for one ivy.xml, including a duplicate key, is logged and the loop
                // moves on to the next manifest.
                dependencyResolutionConfiguration.FileResolveConfigurations.Add(ivyRelativeFile, ivyResolveOptions);
            }
            catch (Exception ex)
            {
                _logger.Warning($"Fail to add {ivyFileRelativePath} to resolution", ex);
            }
        }

        // Manifests come first, then build files, and the scan id is passed as text along with the
        // ivysettings* file pattern.
        var ivyBuildFiles = ivyFiles.Concat(buildFiles);
        await _storeManifestFiles.Store(baseDirectory, _scanArguments.ScanId.ToString(), ivyBuildFiles,
            new ScanFilePattern("ivysettings*"));

        return dependencyResolutionConfiguration;
    }

    /// <summary>
    /// Removes every occurrence of baseDirectory, not only a prefix, then trims leading separators;
    /// e.g. base /repo and /repo/mod/ivy.xml give mod/ivy.xml, and a path that does not contain the
    /// base text comes back unchanged apart from that trim.
    /// </summary>
    private string RemoveBaseDirectory(string baseDirectory, string fullFilePath) =>
        fullFilePath.Replace(baseDirectory, string.Empty).TrimStart(_fileSystem.Path.DirectorySeparatorChar);

    /// <summary>
    /// Returns the first build file that resolves the ivy.xml, in list order.
    /// </summary>
    private async Task<(string? IvyFileParentDir, string? BuildFileRelativePath)>
        RelateBuildFileToIvyFile(
            string baseDirectory,
            string ivyFileRelativePath,
            ICollection<string> buildFilesRelativePaths)
    {
        // A manifest at the root has an empty parent directory, so any build file that is also at
        // the root matches it at once.
        var ivyFileRelativeParentDir = _fileSystem.Path.GetDirectoryName(ivyFileRelativePath) ?? String.Empty;
        foreach (var buildFileRelativePath in buildFilesRelativePaths)
        {
            var buildFileParentDir = _fileSystem.Path.GetDirectoryName(buildFileRelativePath) ?? String.Empty;
            // The plain directory match costs nothing and is tried before parsing; string.Equals
            // here is ordinal and case-sensitive, so paths that differ in case or separator style
            // fall through to parsing.
            if (ivyFileRelativeParentDir.Equals(buildFileParentDir))
            {
                return (buildFileParentDir, buildFileRelativePath);
            }

            // A build file that fails to parse yields no match, and the search moves on to the
            // remaining build files for this ivy.xml.
            var (resultFileParentDir, buildFileResult) = await ParseBuildFileToFindIvyFile(baseDirectory,
                ivyFileRelativePath, buildFileRelativePath);
            if (resultFileParentDir != null && buildFileResult != null)
            {
                return (resultFileParentDir, buildFileResult);
            }
        }

        return (null, null);
    }

    /*
     * The following pattern is present in 'build.xml' files and implies that the managed 'ivy.xml' file is inside the dir resultFileParentDir:
     *
     *  <project basedir="work">
     *          ...
     *  </project>
     *
     * The following pattern is also possible:
     *
     *     <target name="ivyRetrieve" depends="ivyResolve">
     *          <ivy:resolve file="work/ivy.xml" transitive="false"/>
     *     </target>
     * */
    private async Task<(string? ResultFileParentDir, string? buildFileResult)> ParseBuildFileToFindIvyFile(
        string baseDirectory, string ivyFileRelativePath, string buildFileRelativePath)
    {
        const string BaseDir = "basedir";

        try
        {
            var buildFileAbsolutePath = _fileSystem.Path.Combine(baseDirectory, buildFileRelativePath);
            var buildFileRelativeDir = _fileSystem.Path.GetDirectoryName(buildFileRelativePath) ?? String.Empty;
            var ivyFileRelativeDir = _fileSystem.Path.GetDirectoryName(ivyFileRelativePath) ?? String.Empty;
            // Any exception from reading the file or loading the XML, cancellation included, lands
            // in the catch below and counts as no match.
            var buildFileContent = await _fileSystem.ReadFileAsync(buildFileAbsolutePath, _logger, _cancellationToken);
            var xmlTreeHead = new XmlDocument();
            xmlTreeHead.LoadXml(buildFileContent);
            var projectXmlElement = xmlTreeHead.DocumentElement;

            // Check if 'ivy.xml' is generally inside this 'build.xml' file
            if (projectXmlElement != null)
            {
                // Only the root element's attributes are looked at; without a basedir the code
                // goes straight to scanning targets.
                var basedirAttribute = projectXmlElement.Attributes[BaseDir]?.InnerText;
                if (basedirAttribute != null)
                {
                    // Trailing slashes are trimmed so "work/" and "work" resolve the same; e.g.
                    // with separator '/', a build file in mod with basedir "../lib/" resolves to
                    // "lib".
                    basedirAttribute = basedirAttribute.TrimEnd('/');
                    var resultFileParentDir = ResolveDirFromBuildFile(buildFileRelativeDir, basedirAttribute);
                    if (ivyFileRelativeDir.Equals(resultFileParentDir))
                    {
                        return (resultFileParentDir, buildFileRelativePath);
                    }
                }

                // Every ivy:resolve under every target is checked in document order, and the first
                // file attribute that resolves to the manifest's directory wins.
                foreach (var targetElement in projectXmlElement.GetElementsByTagName("target"))
                {
                    foreach (var resolveElement in ((XmlElement)targetElement).GetElementsByTagName("ivy:resolve"))
                    {
                        var fileAttribute = ((XmlElement)resolveElement).Attributes["file"]?.InnerText;
                        // A value with '$' refers to an Ant property, and these are not expanded
                        // here, so such entries are skipped.
                        if (fileAttribute != null && !fileAttribute.Contains('$'))
                        {
                            // Drops the manifest name so the rest is a directory, e.g.
                            // "work/ivy.xml" becomes "work", which is then resolved against the
                            // build file's directory.
                            fileAttribute = fileAttribute.Replace($"/{ManifestFileName}", string.Empty);
                            var resultFileParentDir = ResolveDirFromBuildFile(buildFileRelativeDir, fileAttribute);

                            if (ivyFileRelativeDir.Equals(resultFileParentDir))
                            {
                                return (resultFileParentDir, buildFileRelativePath);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Reports no match after logging, so the caller goes on with the next build file.
            _logger.Warning($"Could not parse {buildFileRelativePath} file", ex);
            return (null, null);
        }

        // Reached when the root element is null, or when neither basedir nor any resolve entry
        // points at the manifest's directory.
        return (null, null);
    }

    /// <summary>
    /// Walks dirAtt's segments starting from the build file's directory: ".." drops the last
    /// segment but never goes past the root, and any other segment is appended; e.g. "a/b" with
    /// "../c" gives "a/c".
    /// </summary>
    private string ResolveDirFromBuildFile(string buildFileParentDir, string dirAtt)
    {
        var buildFileParentPath = buildFileParentDir
            .Split(_fileSystem.Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries).ToList();
        var parentDirsFound = dirAtt.Split(_fileSystem.Path.DirectorySeparatorChar).ToList();
        foreach (var dir in parentDirsFound)
        {
            if (dir.Equals(".."))
            {
                if (buildFileParentPath.Count > 0)
                {
                    buildFileParentPath.RemoveAt(buildFileParentPath.Count - 1);
                }
            }
            else
            {
                buildFileParentPath.Add(dir);
            }
        }

        // An empty list means the walk ended at the base directory, which yields "" and so equals
        // a root-level manifest's empty parent directory.
        if (buildFileParentPath.ToArray().Length == 0)
        {
            return string.Empty;
        }

        return string.Join(_fileSystem.Path.DirectorySeparatorChar, buildFileParentPath.ToArray());
    }
}
