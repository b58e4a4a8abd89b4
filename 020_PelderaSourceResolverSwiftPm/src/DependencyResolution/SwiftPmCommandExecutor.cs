/*
 * Runs `swift package show-dependencies --format json` for one manifest and returns the successful
 * CommandResult. ExecuteDependencyResolutionCommand first checks that `swift package --version`
 * succeeds. It then derives the working directory and an optional https_proxy variable, checks
 * that the manifest exists, and creates any missing Sources/Tests folders for the targets named in
 * it. Only after that does it run the command, retrying on a server error. Failures surface as
 * PrerequisiteException (SwiftPM missing, manifest missing) or as
 * InstallDependenciesFailureException carrying the command's stdout and stderr.
 */
using System.Text.RegularExpressions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;
using MoreLinq;
using System.IO.Abstractions;

namespace Peldera.SourceResolver.SwiftPm.DependencyResolution;

public sealed class SwiftPmCommandExecutor : ISwiftPmCommandExecutor
{
    private readonly ICommandExecutor _commandExecutor;
    private readonly IProxyBuilder _proxyBuilder;
    private readonly IProjectContext _projectContext;
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;
    private const string SwiftPmVersionCommand = "swift package --version";
    private const string SwiftPmDependencyTreeCommandFormat = "swift package show-dependencies --format json";
    /// <summary>
    /// Matches from the opening quote of a `.target(name:` argument up to just before the closing
    /// quote, allowing backslash escapes; for `.target(name: "Core")` the match is `"Core`, whose
    /// leading quote CheckFolders trims.
    /// </summary>
    private const string TargetPattern = @"(?<=.target\(\s*name:\s*)\""([^\""]|\\.)+";
    private const string TargetTestPattern = @"(?<=.testTarget\(\s*name:\s*)\""([^\""]|\\.)+";
    /// <summary>
    /// Only stderr containing this text counts as retryable; every other non-zero exit fails at
    /// once.
    /// </summary>
    private const string RequestedUrlError500Pattern = @"The requested URL returned error: 500";

    /// <summary>
    /// Number of extra attempts after the first run; the default 3 allows up to four runs.
    /// </summary>
    private readonly int _maxRetries;
    private readonly CancellationToken _cancellationToken;
    private readonly Regex _regexTarget = new(TargetPattern, RegexOptions.Multiline | RegexOptions.Compiled);
    private readonly Regex _regexTargetTest = new(TargetTestPattern, RegexOptions.Multiline | RegexOptions.Compiled);

    public SwiftPmCommandExecutor(IProjectContextProvider projectContextProvider, ICommandExecutor commandExecutor, IProxyBuilder proxyBuilder, IExtendedLogger logger, IFileSystem fileSystem, ICancellationTokenProvider cancellationTokenProvider, int maxRetries = 3)
    {
        _projectContext = projectContextProvider.GetProjectContext();
        _commandExecutor = commandExecutor;
        _proxyBuilder = proxyBuilder;
        _logger = logger;
        _fileSystem = fileSystem;
        _maxRetries = maxRetries;
        _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    }

    public async Task<CommandResult> ExecuteDependencyResolutionCommand(string manifestFileRelativePath)
    {
        if (!await SwiftIsInstalled())
        {
            throw new PrerequisiteException("Swift Package Manager is not available", ResolvingModuleType.SwiftPm, DependencyResolverStatus.SwiftPmNotAvailable);
        }

        // GetDirectoryName yields null or empty for a path with no directory part, so the project
        // path itself is used; for `App/Package.swift` the working directory is ProjectPath/App.
        var workingDirectory = _fileSystem.Path.Combine(_projectContext.ProjectPath, _fileSystem.Path.GetDirectoryName(manifestFileRelativePath) ?? "");
        var proxy = _proxyBuilder.GetProxy(_projectContext.ScanArguments.Proxies);
        // The proxy variable is passed only when a proxy is configured; otherwise no extra
        // environment is given to the command.
        var envVars = string.IsNullOrEmpty(proxy) ? null : new Dictionary<string, string> { { Constants.ProxyEnvVarName, proxy } };

        // Runs before the command so each target folder named in the manifest exists when SwiftPM
        // loads the package.
        await CheckFolders(workingDirectory, _fileSystem.Path.GetFileName(manifestFileRelativePath));

        var result = new CommandResult();

        // Inclusive bound: attempt 0 is the first run and attempts 1 through _maxRetries are
        // retries.
        for (var retries = 0; retries <= _maxRetries; retries++)
        {
            if (retries > 0)
            {
                _logger.Info($"Retry execute command: {SwiftPmDependencyTreeCommandFormat}");
            }

            result = await _commandExecutor.ExecuteCommand(new CommandRequest(workingDirectory, SwiftPmDependencyTreeCommandFormat, envVars, ExecutionEnvironment.SwiftPm));

            if (result.ExitCode == 0)
            {
                return result;
            }

            var match = Regex.Match(result.Error, RequestedUrlError500Pattern);
            if (!match.Success)
            {
                // Any failure that is not the HTTP 500 message ends the loop immediately.
                throw ParseBuildCommandError(result.Output, result.Error);
            }
        }

        // Reached only when every attempt failed with the 500 message; the last attempt's output
        // and error are reported.
        throw ParseBuildCommandError(result.Output, result.Error);
    }

    private Task<bool> SwiftIsInstalled()
    {
        return _commandExecutor.IsCommandSuccessfullyExecuted(new CommandRequest(SwiftPmVersionCommand, ExecutionEnvironment.SwiftPm));
    }

    /// <summary>
    /// Throws with FileNotFound status when the manifest is absent. Otherwise it scans the manifest
    /// text for `.target(name:` and `.testTarget(name:` entries and ensures Sources/&lt;name&gt;
    /// and Tests/&lt;name&gt; exist under tempDir.
    /// </summary>
    private async Task CheckFolders(string tempDir, string? manifestFile)
    {
        var fileManifestPath = _fileSystem.Path.Combine(tempDir, manifestFile);

        if (!_fileSystem.File.Exists(fileManifestPath))
        {
            throw new PrerequisiteException("The necessary manifest file does not exist: " + fileManifestPath, ResolvingModuleType.SwiftPm, DependencyResolverStatus.FileNotFound);
        }

        var manifestFileContent = await _fileSystem.ReadFileAsync(fileManifestPath, _logger, _cancellationToken);

        var sourcesFolder = _fileSystem.Path.Combine(tempDir, @"Sources");
        var testsFolder = _fileSystem.Path.Combine(tempDir, @"Tests");

        _regexTarget.Matches(manifestFileContent).ForEach(x => CheckTargetFolder(sourcesFolder, x.Value.TrimStart('\n', '\r', '"')));

        _regexTargetTest.Matches(manifestFileContent).ForEach(x => CheckTargetFolder(testsFolder, x.Value.TrimStart('\n', '\r', '"')));
    }

    private void CheckTargetFolder(string baseFolder, string targetName)
    {
        var pathFolder = _fileSystem.Path.Combine(baseFolder, targetName);
        if (IsInsideFolder(baseFolder, pathFolder))
        {
            EnsureFolderExists(pathFolder);
        }
    }

    /// <summary>
    /// Resolves both paths and accepts pathFolder only if the relative path from the base neither
    /// climbs out (`..` or `../…`) nor is rooted; a target named `../Other` is therefore skipped
    /// rather than created outside Sources.
    /// </summary>
    private bool IsInsideFolder(string baseFolder, string pathFolder)
    {
        var fullBase = _fileSystem.Path.GetFullPath(baseFolder);
        var fullPath = _fileSystem.Path.GetFullPath(pathFolder);
        var relative = _fileSystem.Path.GetRelativePath(fullBase, fullPath);
        return relative != ".."
               && !relative.StartsWith(".." + _fileSystem.Path.DirectorySeparatorChar)
               && !relative.StartsWith(".." + _fileSystem.Path.AltDirectorySeparatorChar)
               && !_fileSystem.Path.IsPathRooted(relative);
    }

    private void EnsureFolderExists(string pathFolder)
    {
        if (!string.IsNullOrEmpty(pathFolder) && !_fileSystem.Directory.Exists(pathFolder))
        {
            _fileSystem.Directory.CreateDirectory(pathFolder);
        }
    }

    /// <summary>
    /// Builds but does not throw the failure exception, so callers throw it; both stderr and stdout
    /// are carried.
    /// </summary>
    private static Exception ParseBuildCommandError(string processOutput, string processError)
    {
        return new InstallDependenciesFailureException($"Failed to run {SwiftPmDependencyTreeCommandFormat} command", ResolvingModuleType.SwiftPm, SwiftPmDependencyTreeCommandFormat, processError, processOutput);
    }
}
