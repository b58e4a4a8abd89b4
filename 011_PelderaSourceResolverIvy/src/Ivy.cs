/*
 * Resolves the dependencies declared in an ivy.xml manifest by running an Ant build that writes
 * Ivy XML reports, then parsing those reports into a shared, stateful dependency-resolution
 * service. IvyDependencyResolver drives the flow: it resets the service, skips build.xml
 * manifests, checks that Ivy is available, saves the build file's text, creates the report folder,
 * runs the command executor, parses the reports and restores the saved text in a finally block.
 * Unless both the IvyReportFilesDir and IvyReportTarget scan arguments are set, IvyFileUtils first
 * injects a report target into the build file. IvyRegistrarModule wires this assembly into
 * Autofac, and IvyExecutionEnvironmentAnalyzer reports the Ivy environment when ivy.xml or
 * build.xml files are present.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using System.Reflection;
using System.Xml;
using Autofac;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.MetricsCollectors;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.PermissionsManagement;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.Ivy.CommandExecutor;
using Peldera.SourceResolver.Ivy.Parser;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Ivy;

/// <summary>
/// Empty marker type, used only through typeof(AssemblyAnchor).Assembly to locate this assembly for
/// registration.
/// </summary>
internal sealed class AssemblyAnchor
{
}

public sealed class IvyRegistrarModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Registers every concrete type in this assembly under all of its interfaces, with a fresh
        // instance for each resolve, so IvyFileUtils and the resolver are never shared between
        // consumers.
        builder.RegisterAssemblyTypes(typeof(AssemblyAnchor).Assembly)
            .AsImplementedInterfaces()
            .InstancePerDependency();

        // The named registration lets callers select the resolver by the string
        // nameof(IvyDependencyResolver), the same name IvyResolveOptions passes to its base as
        // dependencyResolver.
        builder.RegisterType<IvyDependencyResolver>().Named<IDependencyResolver>(nameof(IvyDependencyResolver));
    }
}

public sealed class IvyDependencyResolver : IDependencyResolver
{
    private readonly IDependencyResolutionService _dependencyResolutionService;
    private readonly IIvyReportFileParser _ivyReportFileParser;
    private readonly IExtendedLogger _logger;
    private readonly IIvyCommandExecutor _ivyCommandExecutor;
    private readonly IIvyFileUtils _ivyFileUtils;
    private readonly IScanArguments _scanArguments;
    private readonly IExecutionTimeCollector _executionTimeCollector;
    private readonly IFileSystem _fileSystem;

    public IvyDependencyResolver(IDependencyResolutionService dependencyResolutionService,
        IIvyReportFileParser ivyReportFileParser, IExtendedLogger logger, IIvyCommandExecutor ivyCommandExecutor,
        IIvyFileUtils ivyFileUtils, IScanArgumentsProvider scanArgumentsProvider,
        IExecutionTimeCollector executionTimeCollector, IFileSystem fileSystem)
    {
        _dependencyResolutionService = dependencyResolutionService;
        _ivyReportFileParser = ivyReportFileParser;
        _logger = logger;
        _ivyCommandExecutor = ivyCommandExecutor;
        _ivyFileUtils = ivyFileUtils;
        // Scan arguments are read once at construction and reused for every later call on this
        // instance.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
        _executionTimeCollector = executionTimeCollector;
        _fileSystem = fileSystem;
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependencies(string baseDirectory,
        string relativeFilePath, ResolveOptions? resolveOptions)
    {
        // Both entry points run the same Resolve under the "DependencyResolver" timing flow.
        // Whether the old or new tree shape is returned is decided in EndDependencyResolution from
        // ShouldUseNewTreeStructure, not by which entry point is called.
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
            () => Resolve(baseDirectory, relativeFilePath, resolveOptions),
            "DependencyResolver", relativeFilePath, ResolvingModuleType.Ivy.ToString());
    }

    public Task<IEnumerable<DependencyResolutionResult>> ResolveDependenciesNewTree(
        ResolveOptions? resolveOptions,
        string baseDirectory, string relativeFilePath)
    {
        return _executionTimeCollector.CollectExecutionTimeForManifestFileByFlowAsync(
            () => Resolve(baseDirectory, relativeFilePath, resolveOptions),
            "DependencyResolver", relativeFilePath, ResolvingModuleType.Ivy.ToString());
    }

    private async Task<IEnumerable<DependencyResolutionResult>> Resolve(string baseDirectory,
        string relativeFilePath,
        ResolveOptions? resolveOptions)
    {
        // The resolution service holds state across manifests, so it is reset first. The status
        // then starts as IvyNotAvailable, and any early return that does not change it reports Ivy
        // as missing.
        _dependencyResolutionService.ResetDependencyResolution();
        _dependencyResolutionService.SetPackageManagerFile(relativeFilePath);
        _dependencyResolutionService.SetResolvingModuleType(ResolvingModuleType.Ivy);
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.IvyNotAvailable);

        // A build.xml manifest is only a companion of ivy.xml: it ends with FullResults and no
        // dependencies added for it.
        if (ShouldIgnoreFile(relativeFilePath))
        {
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
            return EndDependencyResolution();
        }

        // These checks come after the build.xml skip, so a build.xml path returns before its
        // options are inspected.
        Ensure.That("resolveOptions is not IvyResolveOptions", resolveOptions is IvyResolveOptions);
        Ensure.That($"{resolveOptions.DependencyType} is not IVY", resolveOptions.DependencyType == DependencyType.IVY);
        Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);

        // When Ivy is unavailable the status stays IvyNotAvailable. No Success or Failure is set before
        // ending.
        if (!await _ivyCommandExecutor.IsIvyAvailable())
        {
            return EndDependencyResolution();
        }

        return await GenerateDependencies(baseDirectory, relativeFilePath, resolveOptions);
    }

    private bool ShouldIgnoreFile(string fullFilePath)
    {
        return _fileSystem.Path.GetFileName(fullFilePath).EqualsIgnoreCase("build.xml");
    }

    private async Task<IEnumerable<DependencyResolutionResult>> GenerateDependencies(string baseDirectory,
        string relativeFilePath, ResolveOptions resolveOptions)
    {
        // This cast relies on the IvyResolveOptions check in Resolve.
        var options = (IvyResolveOptions)resolveOptions;
        var ivyReportFilesDir = GetIvyReportFilesDirectory(baseDirectory, options);
        // The text is read before the try so the finally block has something to restore. A failure
        // here propagates to the caller without setting FailedToResolve.
        var buildFileOriginalContent = await _ivyFileUtils.GetBuildFileOriginalContent(
            baseDirectory, options.BuildFileRelativePath);
        try
        {
            await GenerateReportFiles(baseDirectory, relativeFilePath, options.BuildFileRelativePath,
                ivyReportFilesDir);
            // Parsing runs only after report generation succeeds. FullResults is set only after
            // parsing, so a throw from either step leaves the status to the catch below.
            ParseReportFiles(ivyReportFilesDir);
        }
        catch (Exception e)
        {
            // Any failure becomes FailedToResolve with a message and is not rethrown, so the
            // caller still receives whatever the service ends with.
            _logger.Warning(e.Message, exception: e);
            _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FailedToResolve);
            _dependencyResolutionService.SetMessage($"IvyDependencyResolver failed - {e.Message}");
        }
        finally
        {
            // Runs on success and on failure, undoing the target that PrepareBuildFile injected
            // into the build file.
            await _ivyFileUtils.RestoreBuildFile(baseDirectory, options.BuildFileRelativePath,
                buildFileOriginalContent);
        }

        return EndDependencyResolution();
    }

    /// <summary>
    /// Example with base "/repo" and ReportFilesDir "mod": when the flags are missing, the result
    /// is "/repo/mod/ivyReports". When both flags are set, a rooted IvyReportFilesDir such as
    /// "/tmp/r" is used unchanged and ignores both base and ReportFilesDir, while a relative "out"
    /// gives "/repo/mod/out".
    /// </summary>
    internal string GetIvyReportFilesDirectory(string baseDirectory, IvyResolveOptions options)
    {
        if (IvyFlagsMissing())
        {
            // "ivyReports" matches the "./ivyReports" todir that PrepareBuildFile writes into the
            // injected report target.
            return GetIvyReportFilesDirectory(baseDirectory, options, "ivyReports");
        }

        if (_fileSystem.Path.IsPathRooted(_scanArguments.IvyReportFilesDir))
        {
            return _scanArguments.IvyReportFilesDir;
        }

        return GetIvyReportFilesDirectory(baseDirectory, options, _scanArguments.IvyReportFilesDir);
    }

    private string GetIvyReportFilesDirectory(string baseDirectory, IvyResolveOptions options, string directory)
    {
        // When ReportFilesDir is an empty string, the report directory sits directly under
        // baseDirectory.
        if (!string.Empty.Equals(options.ReportFilesDir))
        {
            return _fileSystem.Path.Combine(baseDirectory, options.ReportFilesDir, directory);
        }

        return _fileSystem.Path.Combine(baseDirectory, directory);
    }

    private async Task GenerateReportFiles(string baseDirectory, string relativeFilePath,
        string buildFileRelativePath, string ivyReportFilesDir)
    {
        if (IvyFlagsMissing())
        {
            // Default mode: the report target is injected into the build file before Ant runs. The
            // folder is created in between, so it exists when the reports are written.
            await _ivyFileUtils.PrepareBuildFile(baseDirectory, buildFileRelativePath, relativeFilePath);
            // Creates the folder if it is absent, then assigns exclusive permissions to the
            // current user context whether or not it already existed.
            _ivyFileUtils.CreateIvyReportsDisposableFolder(ivyReportFilesDir);
            await _ivyCommandExecutor.GenerateReportFiles(baseDirectory, buildFileRelativePath);
        }
        else
        {
            _ivyFileUtils.CreateIvyReportsDisposableFolder(ivyReportFilesDir);
            // Custom mode: the build file is left unedited and the user-supplied target name is
            // passed to the executor.
            await _ivyCommandExecutor.GenerateReportFiles(baseDirectory, buildFileRelativePath,
                _scanArguments.IvyReportTarget);
        }
    }

    private bool IvyFlagsMissing()
    {
        // Both flags must be non-blank for custom mode. For example, IvyReportFilesDir "out" with
        // a blank IvyReportTarget still falls back to the injected target and the "ivyReports"
        // folder.
        return string.IsNullOrWhiteSpace(_scanArguments?.IvyReportFilesDir) ||
               string.IsNullOrWhiteSpace(_scanArguments?.IvyReportTarget);
    }

    private void ParseReportFiles(string ivyReportFilesDir)
    {
        // The parser writes the dependencies it finds directly into the shared resolution service.
        _ivyReportFileParser.ResolveReportFile(_dependencyResolutionService, ivyReportFilesDir);
        _dependencyResolutionService.SetDependencyResolverStatus(DependencyResolverStatus.FullResults);
    }

    private IEnumerable<DependencyResolutionResult> EndDependencyResolution()
    {
        // ToArray materializes the result, so later resets of the service by another manifest
        // cannot change what was returned.
        return _scanArguments.ShouldUseNewTreeStructure
            ? _dependencyResolutionService.EndDependencyResolution().ToArray()
            : _dependencyResolutionService.EndDependencyResolutionOldTree().ToArray();
    }
}

/// <summary>
/// Reports the Ivy execution environment when any given path has the file name ivy.xml or
/// build.xml, compared case-insensitively. It logs the addition and returns a single Ivy entry;
/// otherwise it returns an empty sequence.
/// </summary>
[ExcludeFromCodeCoverage]
internal sealed class IvyExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    public IvyExecutionEnvironmentAnalyzer(IFileSystem fileSystem, IExtendedLogger logger)
    {
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths,
        string baseDirectory)
    {
        if (GetManifestFiles(relativeFilePaths).Any())
        {
            _logger.ExecutionEnvironmentAdded(ExecutionEnvironment.Ivy);
            return Task.FromResult(ExecutionEnvironment.Ivy.ToSingleItemArray().AsEnumerable());
        }

        return Enumerable.Empty<ExecutionEnvironment>().ToTask();
    }

    private IEnumerable<string> GetManifestFiles(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths.Where(filePath =>
            _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("ivy.xml") ||
            _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("build.xml"));
    }
}

public sealed class IvyResolutionConfiguration : IResolutionConfiguration
{
    /// <summary>
    /// A new pattern list is built on each access and contains the same two file names that the
    /// analyzer matches.
    /// </summary>
    public ScanFilePattern SupportedFilePatterns => new(["ivy.xml", "build.xml"]);
}

/// <summary>
/// BuildFileRelativePath is the Ant build file relative to the scan's base directory.
/// ReportFilesDir is an extra segment placed between the base directory and the report folder, and
/// an empty string means none.
/// </summary>
public sealed class IvyResolveOptions : ResolveOptions
{
    public string BuildFileRelativePath { get; }
    public string ReportFilesDir { get; }

    public IvyResolveOptions(string buildFileRelativePath, string reportFilesDir) : base(DependencyType.IVY,
        dependencyResolver: nameof(IvyDependencyResolver))
    {
        BuildFileRelativePath = buildFileRelativePath;
        ReportFilesDir = reportFilesDir;
    }
}

public sealed class IvyFileUtils : IIvyFileUtils
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;
    private readonly IUserContext _userContext;
    private readonly IPermissionsManager _permissionsManager;
    private readonly IOperatingSystemProvider _operatingSystemProvider;
    /// <summary>
    /// The scan cancellation token and the user context are captured once, at construction.
    /// </summary>
    private readonly CancellationToken _cancellationToken;

    public IvyFileUtils(IFileSystem fileSystem, IExtendedLogger logger, IUserContextProvider userContextProvider,
        IPermissionsManager permissionsManager, IOperatingSystemProvider operatingSystemProvider,
        ICancellationTokenProvider cancellationTokenProvider)
    {
        _fileSystem = fileSystem;
        _logger = logger;
        _userContext = userContextProvider.GetUserContext();
        _permissionsManager = permissionsManager;
        _operatingSystemProvider = operatingSystemProvider;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    public async Task<string> GetBuildFileOriginalContent(string workingDirectory, string buildFileRelativeFilePath)
    {
        var buildFileFullPath = _fileSystem.Path.Combine(workingDirectory, buildFileRelativeFilePath);
        // Reads with the scan cancellation token. GenerateDependencies keeps this text so it can
        // write it back after the scan.
        return await _fileSystem.ReadFileAsync(buildFileFullPath, _logger, _cancellationToken);
    }

    public Task RestoreBuildFile(string baseDirectory, string buildFileRelativePath, string originalContent)
    {
        var buildFileFullPath = _fileSystem.Path.Combine(baseDirectory, buildFileRelativePath);
        // Writes the saved text back over the build file, undoing whatever ChangeBuildFile wrote.
        return _fileSystem.RestoreContentAsync(buildFileFullPath, originalContent, _logger, _cancellationToken);
    }

    public Task PrepareBuildFile(string workingDirectory, string buildFileRelativeFilePath,
        string manifestFileRelativeFilePath)
    {
        // The target name and the "./ivyReports" todir are fixed here. The resolver's default
        // report directory uses the matching "ivyReports" folder name.
        return GenerateBuildFile(workingDirectory, buildFileRelativeFilePath, manifestFileRelativeFilePath,
            "generateIvyReportsForDependencyScan", "./ivyReports");
    }

    private async Task GenerateBuildFile(string workingDirectory, string buildFileRelativeFilePath,
        string manifestFileRelativeFilePath, string reportTargetName, string ivyReportsFileDir)
    {
        var buildFileFullPath = _fileSystem.Path.Combine(workingDirectory, buildFileRelativeFilePath);
        var manifestFileFullPath = _fileSystem.Path.Combine(workingDirectory, manifestFileRelativeFilePath);

        // The build file is read again here so ChangeBuildFile can restore it itself if its own
        // rewrite fails.
        var buildFileOriginalContent =
            await GetBuildFileOriginalContent(workingDirectory, buildFileRelativeFilePath);
        var ivyConfigurations = FetchConfigurationsFromIvyFile(manifestFileFullPath);
        await ChangeBuildFile(buildFileFullPath, buildFileOriginalContent, ivyConfigurations, reportTargetName,
            ivyReportsFileDir);
    }

    /// <summary>
    /// An existing folder is reused rather than recreated. Permissions are assigned in both cases.
    /// </summary>
    public DisposableFolder CreateIvyReportsDisposableFolder(string ivyReportsFolderDir)
    {
        var disposableReportFolder = new DisposableFolder(ivyReportsFolderDir, _logger, _operatingSystemProvider,
            _fileSystem);
        if (!_fileSystem.Directory.Exists(ivyReportsFolderDir))
        {
            disposableReportFolder.Create();
        }

        _permissionsManager.AssignExclusivePermissions(ivyReportsFolderDir, _userContext);
        return disposableReportFolder;
    }

    /// <summary>
    /// Example: &lt;configurations&gt;&lt;conf name="compile"/&gt;&lt;conf
    /// name="test"/&gt;&lt;/configurations&gt; yields "compile,test". Without any configurations
    /// element the result is "default", and a configurations element with no conf children yields
    /// an empty string.
    /// </summary>
    private string FetchConfigurationsFromIvyFile(string manifestFileFullPath)
    {
        try
        {
            var buildFileContent = _fileSystem.ReadFile(manifestFileFullPath, _logger);
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(buildFileContent);
            var root = xmlDocument.DocumentElement;
            var configurationsValue = "default";
            if (root != null)
            {
                // GetElementsByTagName searches all descendants, so configurations and conf
                // elements are collected at any depth, in document order.
                var configurationsList = root.GetElementsByTagName("configurations");
                if (configurationsList.Count > 0)
                {
                    var configurationsNode = configurationsList;
                    var configurations = new List<string>();
                    foreach (XmlElement? configurationNode in configurationsNode)
                    {
                        if (configurationNode != null)
                        {
                            var configList = configurationNode.GetElementsByTagName("conf");
                            configurations.AddRange(from XmlElement? configItem in configList
                                select configItem.Attributes["name"]?.InnerText);
                        }
                    }

                    configurationsValue = string.Join(',', configurations.ToArray());
                    _logger.Debug($"Found Ivy configurations: {configurationsValue}");
                    return configurationsValue;
                }
            }

            _logger.Debug($"Found Ivy configurations: {configurationsValue}");
            return configurationsValue;
        }
        catch (Exception e)
        {
            // Any failure, such as a missing manifest or invalid XML, is wrapped in
            // InstallDependenciesFailureException. GenerateDependencies catches that exception and
            // records FailedToResolve.
            throw new InstallDependenciesFailureException("Error fetching Ivy configurations",
                ResolvingModuleType.Ivy, string.Empty, "Error fetching Ivy configurations", e.ToString());
        }
    }

    private async Task ChangeBuildFile(string buildFileFullPath, string buildFileOriginalContent,
        string ivyConfigurations, string reportTargetName, string ivyReportsFileDir)
    {
        try
        {
            var buildFileContent =
                await _fileSystem.ReadFileAsync(buildFileFullPath, _logger, _cancellationToken);

            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(buildFileContent);
            var root = xmlDocument.DocumentElement;

            // With no root element there is nowhere to put the target, so the file is left
            // unwritten.
            if (root == null)
            {
                return;
            }

            var ivyTargetNode =
                CreateIvyTargetNode(xmlDocument, ivyConfigurations, reportTargetName, ivyReportsFileDir);

            //Appending target element inside main root element ("project")
            var elements = root.GetElementsByTagName("target");
            if (elements.Count > 0)
            {
                var hierarchyTarget = elements.Item(elements.Count - 1);

                //Appending target element after hierarchy target
                if (hierarchyTarget?.ParentNode != null)
                {
                    hierarchyTarget.ParentNode.InsertAfter(ivyTargetNode,
                        hierarchyTarget);
                }
            }
            else
            {
                // With no targets, the new target goes after the root's last child. If the root
                // has no children, InsertAfter with a null reference inserts the target at the
                // beginning instead.
                var root1 = root.LastChild;
                root.InsertAfter(ivyTargetNode, root1);
            }

            // OuterXml serializes the whole reparsed document, so the formatting can differ from
            // the original. The saved original text is restored afterwards in every case.
            buildFileContent = xmlDocument.OuterXml;
            var buildFileInfo = _fileSystem.FileInfo.New(buildFileFullPath);
            await _fileSystem.WriteFileAsync(buildFileInfo.FullName, buildFileContent, _cancellationToken);
        }
        catch (Exception e)
        {
            // Restores the original text before rethrowing so a partly rewritten build file is not
            // left on disk. The wrapped exception carries the full text of the inner one.
            await _fileSystem.RestoreContentAsync(buildFileFullPath, buildFileOriginalContent, _logger,
                _cancellationToken);
            throw new InstallDependenciesFailureException("Error changing build.xml file",
                ResolvingModuleType.Ivy, string.Empty, "Error changing build.xml file", e.ToString());
        }
    }

    /// <summary>
    /// Builds a target element named reportTargetName that holds ivy:resolve followed by
    /// ivy:report. Resolve is appended first so Ant resolves dependencies before reporting on them.
    /// </summary>
    private static XmlNode CreateIvyTargetNode(XmlDocument doc, string ivyConfigurations, string reportTargetName,
        string ivyReportsFileDir)
    {
        var ivyReportNode = CreateIvyReportNode(doc, ivyConfigurations, ivyReportsFileDir);

        var target = doc.CreateElement("target");

        var name = doc.CreateAttribute("name");
        name.Value = reportTargetName;
        var description = doc.CreateAttribute("description");
        description.Value = "Generate Ivy report files";
        target.Attributes.Append(name);
        target.Attributes.Append(description);

        // The element is created in the antlib:org.apache.ivy.ant namespace with the ivy prefix,
        // so the serialized XML names it ivy:resolve.
        var ivyAntResolve = doc.CreateElement("ivy", "resolve", "antlib:org.apache.ivy.ant");
        target.AppendChild(ivyAntResolve);
        target.AppendChild(ivyReportNode);
        return target;
    }

    private static XmlNode CreateIvyReportNode(XmlDocument doc, string ivyConfigurations,
        string ivyReportsFileDir)
    {
        // The report is configured to produce only XML output, with graph and XSL output turned
        // off. It covers the comma-separated configurations from ivy.xml and writes them under
        // ivyReportsFileDir.
        var report = doc.CreateElement("ivy", "report", "antlib:org.apache.ivy.ant");

        var graphAttribute = doc.CreateAttribute("graph");
        graphAttribute.Value = "false";

        var xslAttribute = doc.CreateAttribute("xsl");
        xslAttribute.Value = "false";

        var xmlAttribute = doc.CreateAttribute("xml");
        xmlAttribute.Value = "true";

        var confAttribute = doc.CreateAttribute("conf");
        confAttribute.Value = ivyConfigurations;

        var todirAttribute = doc.CreateAttribute("todir");
        todirAttribute.Value = ivyReportsFileDir;

        report.Attributes.Append(graphAttribute);
        report.Attributes.Append(xslAttribute);
        report.Attributes.Append(xmlAttribute);
        report.Attributes.Append(confAttribute);
        report.Attributes.Append(todirAttribute);

        return report;
    }
}
