/*
 * Builds Gradle command lines for the dependencies, projects and properties tasks and hands them
 * to IGradleCommandExecutor for execution and parsing. Each command joins the execution module, an
 * init script when partial results are requested, the task name, fixed quiet/no-daemon arguments,
 * proxy parameters and any extra Gradle arguments from the scan. GetBuildFile and
 * GetGradleProjects call IsInstalled first, which also sets the executor's Java environment, and
 * return empty results when neither Gradle nor the wrapper works. The dependency methods do not
 * call it themselves.
 */
using Peldera.Infra;
using Peldera.SourceResolver.Gradle.Exceptions;
using Peldera.SourceResolver.Gradle.Models;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.ProxyBuilder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Gradle.Services;

public sealed class GradleService(
    IProxyBuilder proxyBuilder, 
    IGradleCommandExecutor gradleCommandExecutor, 
    IScanArgumentsProvider scanArgumentsProvider,
    ISourceResolverConfiguration sourceResolverConfiguration)
    : IGradleService
{
    /// <summary>
    /// Read once at construction; every generated command uses the same arguments and proxies.
    /// </summary>
    private readonly IScanArguments _scanArguments = scanArgumentsProvider.GetScanArguments();
    private readonly IProxyBuilder _proxyBuilder = proxyBuilder;
    private readonly IGradleCommandExecutor _gradleCommandExecutor = gradleCommandExecutor;
    private readonly ISourceResolverConfiguration _sourceResolverConfiguration = sourceResolverConfiguration;

    public Task<GradleInstallationStatus> IsInstalled(string workingDirectory, bool useWrapper)
    {
        return _gradleCommandExecutor.IsGradleInstalled(workingDirectory, useWrapper);
    }

    public Task<DependencyServiceResolutionResult<IGradleTextTreeRow>> ResolveDependencies(
        string workingDirectory, bool ignoreFailedDependencies, bool useWrapper = false)
    {
        Ensure.NotNullOrWhitespace(nameof(workingDirectory), workingDirectory);

        return ResolveDependencies(workingDirectory, useWrapper,
            dependenciesTaskName: "dependencies", ignoreFailedDependencies);
    }

    /// <summary>
    /// The task becomes "&lt;module&gt;:dependencies", for example "app" gives "app:dependencies".
    /// </summary>
    public Task<DependencyServiceResolutionResult<IGradleTextTreeRow>> ResolveModuleDependencies(
        string workingDirectory, string moduleName, bool ignoreFailedDependencies, bool useWrapper = false)
    {
        Ensure.NotNullOrWhitespace(nameof(workingDirectory), workingDirectory);
        Ensure.NotNullOrWhitespace(nameof(moduleName), moduleName);

        return ResolveDependencies(workingDirectory, useWrapper,
            dependenciesTaskName: moduleName + ":" + "dependencies", ignoreFailedDependencies);
    }

    /// <summary>
    /// Runs "&lt;module&gt;:properties" and returns the build file relative to projectDirectory.
    /// For example, output "buildFile: /repo/app/build.gradle\r" with projectDirectory "/repo"
    /// gives "app/build.gradle". It returns an empty string when nothing is installed, the command
    /// fails or no line matches.
    /// </summary>
    public async Task<string> GetBuildFile(string workingDirectory, string projectDirectory, string moduleName, bool useWrapper = false)
    {
        GradleInstallationStatus gradleInstallationStatus = await IsInstalled(workingDirectory, useWrapper);
        if (!gradleInstallationStatus.GradleInstalled && !gradleInstallationStatus.GradleWrapperInstalled)
        {
            return string.Empty;
        }

        var executionModule = GradleUtils.GetGradleExecutionModule(useWrapper);
        // When no GRADLE entry exists, the value stays null, and interpolation in GenerateCommand
        // turns it into nothing.
        _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.GRADLE, out var gradleAdditionalParameters);
        var gradleArguments = GetGradleArguments();
        var proxy = _proxyBuilder.GetProxy(_scanArguments.Proxies, addGradleProxiesParameters: true);

        var moduleProperty = moduleName + ":" + "properties";
        var command = GenerateCommand(executionModule, moduleProperty, gradleArguments, proxy, gradleAdditionalParameters);
        var result = await _gradleCommandExecutor.ExecuteCommand(workingDirectory, command);

        if (result.ExitCode != 0)
        {
            return string.Empty;
        }

        // "." does not match "\n", so only the rest of the first matching line is captured, but a
        // trailing "\r" can be, hence the TrimEnd below.
        Regex buildFileRegex = new("buildFile:\\s*(?<buildFile>.*)", RegexOptions.Compiled);
        Match match = buildFileRegex.Match(result.Output);

        // Replace removes every occurrence of projectDirectory in the captured path, then leading
        // slashes of either kind are stripped.
        return match.Success ? match.Groups["buildFile"].Value.Replace(projectDirectory, string.Empty).TrimStart('/', '\\').TrimEnd('\r') : string.Empty;
    }

    /// <summary>
    /// Unlike GetBuildFile, a failing command throws FetchGradleProjectsException instead of
    /// returning an empty result.
    /// </summary>
    public async Task<IEnumerable<string>> GetGradleProjects(string workingDirectory, bool useWrapper = false)
    {
        GradleInstallationStatus gradleInstallationStatus = await IsInstalled(workingDirectory, useWrapper);
        if (!gradleInstallationStatus.GradleInstalled && !gradleInstallationStatus.GradleWrapperInstalled)
        {
            return Enumerable.Empty<string>();
        }

        var executionModule = GradleUtils.GetGradleExecutionModule(useWrapper);
        _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.GRADLE, out var gradleAdditionalParameters);
        var gradleArguments = GetGradleArguments();
        var proxy = _proxyBuilder.GetProxy(_scanArguments.Proxies, addGradleProxiesParameters: true);

        var command = GenerateCommand(executionModule, "projects", gradleArguments, proxy, gradleAdditionalParameters);
        var result = await _gradleCommandExecutor.ExecuteCommand(workingDirectory, command);

        if (result.ExitCode != 0)
        {
            throw new FetchGradleProjectsException();
        }

        List<string> projects = new();
        // Captures the quoted name, so "Project ':app'" yields ":app". Distinct then drops names
        // that appear more than once in the output.
        Regex projectRegex = new("Project '(?<project>[^']+)'", RegexOptions.Compiled);
        foreach (Match match in projectRegex.Matches(result.Output))
        {
            projects.Add(match.Groups["project"].Value);
        }

        return projects.Distinct();
    }

    private Task<DependencyServiceResolutionResult<IGradleTextTreeRow>> ResolveDependencies(
        string workingDirectory, bool useWrapper, string dependenciesTaskName, bool ignoreFailedDependencies)
    {
        var executionModule = GradleUtils.GetGradleExecutionModule(useWrapper);
        _scanArguments.AdditionalScanArguments.TryGetValue(DependencyType.GRADLE, out var gradleAdditionalParameters);
        var gradleArguments = GetGradleArguments();
        var proxy = _proxyBuilder.GetProxy(_scanArguments.Proxies, addGradleProxiesParameters: true);

        var command = GenerateCommand(executionModule, dependenciesTaskName, gradleArguments, proxy, gradleAdditionalParameters);
        return _gradleCommandExecutor.RunGradleDependenciesCommand(workingDirectory, command, ignoreFailedDependencies);
    }

    /// <summary>
    /// Pieces are always joined by single spaces, so empty parts leave extra spaces. For example,
    /// module "gradle", task "projects", arguments "-q --no-daemon --no-parallel", an empty proxy
    /// and null extras give "gradle projects -q --no-daemon --no-parallel  ".
    /// </summary>
    private string GenerateCommand(string? executionModule, string taskName, string? gradleArguments, string proxyParameters, string? gradleAdditionalParameters)
    {
        StringBuilder command = new();
        command.Append($"{executionModule}");

        if (_scanArguments.ShouldResolvePartialResults)
        {
            var script = GetInitGradleScript();
            command.Append($" {script}");
        }

        command.Append($" {taskName} {gradleArguments} {proxyParameters} {gradleAdditionalParameters}");

        return command.ToString();
    }

    private string? GetGradleArguments()
    {
        // Trim removes the trailing space left when partial results are off and no heap option is
        // appended.
        var disableDaemon = "-q --no-daemon --no-parallel " + (_scanArguments.ShouldResolvePartialResults ? "-Dorg.gradle.jvmargs=-Xmx1g" : string.Empty);
        disableDaemon = disableDaemon.Trim();
        if (!_sourceResolverConfiguration.DisablePackageManagersProxy)
        {
            return disableDaemon;
        }

        // When the package-manager proxy is disabled, both proxy host properties are appended with
        // no value.
        return $"{disableDaemon} -Dhttp.proxyHost -Dhttps.proxyHost";
    }

    private static string GetInitGradleScript()
    {
        return "--init-script /usr/share/gradle/init.gradle";
    }
}
