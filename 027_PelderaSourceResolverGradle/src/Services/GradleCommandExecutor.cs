/*
 * Runs Gradle and Gradle-wrapper commands through the shared command executor and turns their
 * results into an installation status, a parsed dependency tree or a typed exception.
 * IsGradleInstalled sets up the state that later calls depend on: it replaces the
 * environment-variable map and chooses the execution environment, and RunGradleDependenciesCommand
 * and ExecuteCommand both reuse those fields. Until IsGradleInstalled runs, the fields hold an
 * empty map and the JDK 11 environment. For the wrapper, it marks the script executable, rewrites
 * its CRLF line endings when partial results are requested, and probes "--version" through a set
 * of prerequisite checkers that can switch the distribution URL.
 */
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Metrics;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Gradle.Exceptions;
using Peldera.SourceResolver.Gradle.GradleWrapperFallbacks;
using Peldera.SourceResolver.Gradle.Models;
using Peldera.SourceResolver.Gradle.PreRequisiteChecker;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.OperatingSystem;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Gradle.Services;

public sealed class GradleCommandExecutor(
    ICommandExecutor commandExecutor,
    IUserContextProvider userContextProvider,
    IScanArgumentsProvider scanArgumentsProvider,
    IGradleTextTreeRow gradleTextTreeRow,
    IExtendedLogger logger,
    IFileSystem fileSystem,
    IOperatingSystemProvider operatingSystemProvider,
    IFeatureFlagsProvider featureFlagsProvider,
    ICancellationTokenProvider cancellationTokenProvider,
    IEnvironmentVariableProvider environmentVariableProvider,
    IGradlePreRequisiteCheckerFactory? preRequisitesFactory = null)
    : IGradleCommandExecutor
{
    /// <summary>
    /// When no factory is injected, the default GradlePreRequisiteCheckerFactory is used.
    /// </summary>
    private readonly IGradlePreRequisiteCheckerFactory _preRequisitesFactory = preRequisitesFactory ?? new GradlePreRequisiteCheckerFactory();

    private readonly IOperatingSystemProvider _operatingSystemProvider = operatingSystemProvider;
    private readonly IEnvironmentVariableProvider _environmentVariableProvider = environmentVariableProvider;
    private readonly IGradleTextTreeRow _gradleTextTreeRow = gradleTextTreeRow;
    private readonly ICommandExecutor _commandExecutor = commandExecutor;
    /// <summary>
    /// Scan arguments and user context are read once at construction and reused by every call.
    /// </summary>
    private readonly IScanArguments _scanArguments = scanArgumentsProvider.GetScanArguments();
    private readonly IUserContext _userContext = userContextProvider.GetUserContext();
    private readonly IFileSystem _fileSystem = fileSystem;
    private readonly IExtendedLogger _logger = logger;
    
    private readonly CancellationToken _cancellationToken = cancellationTokenProvider.GetScanCancellationToken();
    
    /// <summary>
    /// Replaced with a fresh empty map on each IsGradleInstalled call, then passed to the wrapper
    /// probe and to every later command.
    /// </summary>
    private IDictionary<string, string> _envVars = new Dictionary<string, string>();

    /// <summary>
    /// Mutable: IsGradleInstalled resets it to JDK 17 or JDK 11, and
    /// GetJavaEnvironmentForWrapperVersion may lower it to JDK 8. All later commands run in
    /// whatever value it holds.
    /// </summary>
    private ExecutionEnvironment _executionEnvironment = ExecutionEnvironment.Gradle7Jdk11;

    private readonly GradleWrapperUtil _util = new(fileSystem);
    
    private readonly IFeatureFlags _featureFlags = featureFlagsProvider.GetFeatureFlags();

    public async Task<GradleInstallationStatus> IsGradleInstalled(string workingDirectory, bool useWrapper)
    {
        _envVars = new Dictionary<string, string>();
        if (_featureFlags.SourceResolverJava17Enabled)
        {
            // We don't want to mess with the JAVA_HOME environment variable if we use the flag
            _logger.Info("Using Java 17 for dependency resolution.");
            _executionEnvironment = ExecutionEnvironment.Gradle7Jdk17;
        }
        else
        {
            _executionEnvironment = ExecutionEnvironment.Gradle7Jdk11;
            await GetJavaEnvironmentForWrapperVersion(workingDirectory, useWrapper);
        }
        
        // Tests the system Gradle on its own, in the environment just chosen, whether or not the
        // wrapper is used.
        bool isGradleInstalled = await _commandExecutor.IsCommandSuccessfullyExecuted(new CommandRequest(
            workingDirectory,
            command: "gradle --version",
            _executionEnvironment
        ));

        // Without the wrapper, the wrapper flag is always reported false and no wrapper work
        // happens.
        if (!useWrapper)
        {
            return new GradleInstallationStatus(isGradleInstalled, false);
        }

        _logger.Debug("Checking if gradlew is available");
        // Runs only for its side effects before the probe: chmod on the wrapper script and, for
        // partial results, line-ending normalisation.
        var executionGradleModule = await GetExecutionModule(workingDirectory, useWrapper: true);

        bool isGradleWrapperInstalled = await EnsureGradleWrapperIsInstalled(workingDirectory, executionGradleModule,_envVars);
        return new GradleInstallationStatus(isGradleInstalled, isGradleWrapperInstalled);
    }
    
    public async Task<DependencyServiceResolutionResult<IGradleTextTreeRow>> RunGradleDependenciesCommand(
        string workingDirectory, string command, bool ignoreFailedDependencies)
    {
        // Trimming drops the trailing spaces that GradleService.GenerateCommand leaves when its
        // optional parts are empty.
        command = command.Trim();
        _logger.Debug("Running command: " + command);
        var result = await _commandExecutor.ExecuteCommand(new CommandRequest(
            workingDirectory,
            command,
            environmentVariables: _envVars,
            _executionEnvironment));

        // A non-zero exit never reaches the parser; ParseErrorResponse picks the exception type.
        if (result.ExitCode != 0)
        {
            throw ParseErrorResponse(result, workingDirectory, command);
        }

        try
        {
            return _gradleTextTreeRow.Parse(
                result.Output,
                ignoreFailedDependencies,
                _scanArguments.GradleExcludedScopes,
                _scanArguments.GradleIncludedScopes,
                _scanArguments.GradleDevDependenciesScopes,
                _scanArguments.GradlePluginDependenciesScopes);
        }
        catch (PrivateArtifactoryInaccessibleException e)
        {
            // Attaches the command, stderr and stdout to the parser's exception, and the bare
            // throw keeps its stack trace.
            e.Error = result.Error;
            e.Command = command;
            e.Output = result.Output;
            e.ResolvingModuleType = ResolvingModuleType.Gradle;
            throw;
        }
    }

    public Task<CommandResult> ExecuteCommand(string workingDirectory, string command)
        => _commandExecutor.ExecuteCommand(new CommandRequest(workingDirectory, command, _envVars, _executionEnvironment));

    /// <summary>
    /// Decides only between keeping the current environment and switching to JDK 8. When the
    /// wrapper is not used it returns at once. A wrapper version of 0 means it could not be read;
    /// that is only logged, and the comparisons below still run with 0.
    /// </summary>
    private async Task GetJavaEnvironmentForWrapperVersion(string baseDirectory, bool useWrapper)
    {
        if (!useWrapper)
        {
            return;
        }

        int gradleVersion = _util.EvaluateGradleVersionInUse(baseDirectory);
        if (gradleVersion == 0)
        {
            _logger.Warning("Cannot evaluate the Gradle wrapper version from distribution URL.");
        }
        
        var currentJavaHome = _environmentVariableProvider.GetEnvironmentVariable("JAVA_HOME");
        
        // The java command is built before the early return below, so JAVA_HOME is read even when
        // it goes unused.
        var javaVersionCommand = GenerateJavaVersionCommand(currentJavaHome);
        if (gradleVersion >= Constants.MinGradleVersionForJavaAbove8)
        {
            // No environment change required
            return;
        }

        // With partial results it switches to JDK 8 without running java, so no Java version check
        // can fail here.
        if (_scanArguments.ShouldResolvePartialResults)
        {
            _logger.Info("Using Java 8 for dependency resolution.");
            _executionEnvironment = ExecutionEnvironment.Gradle7Jdk8;
            return;
        }
       
        // A failing "java -version" throws a PrerequisiteException, and nothing in
        // IsGradleInstalled catches it.
        var javaVersion = await EvaluateJavaVersionInUse(baseDirectory, javaVersionCommand);
        // At or below Java8Version, the environment stays at the JDK 11 value set in
        // IsGradleInstalled.
        if (javaVersion <= Constants.Java8Version)
        {
            // No environment change required
            return;
        }
        
        _logger.Info("Using Java 8 for dependency resolution.");
        _executionEnvironment = ExecutionEnvironment.Gradle7Jdk8;
    }

    private static PackageManagerException ParseErrorResponse(CommandResult result, string workingDirectory, string command)
    {
        // Either Android marker in stderr is treated as a missing gradle.properties setting rather
        // than a general failure.
        if (result.Error.Contains("'android.useAndroidX' property is not enabled") || result.Error.Contains("androidx.annotation"))
        {
            return new PrerequisiteException("Missing android properties in file gradle.properties", ResolvingModuleType.Gradle,
                DependencyResolverStatus.GradlePropertiesFileMissing);
        }

        // Every other error is an install failure carrying "command at directory", stderr and
        // stdout.
        return new InstallDependenciesFailureException("Failed to resolve gradle dependencies", ResolvingModuleType.Gradle,
            command + " at " + workingDirectory, result.Error, result.Output);
    }

    private Func<string, Task<CommandResult>> CheckWrapperVersion(string workingDirectory, IDictionary<string, string> envVars)
    {
        // The lambda reads _executionEnvironment when it is invoked, not when it is created, so it
        // uses the environment current at probe time.
        return cmd => _commandExecutor.ExecuteCommand(new CommandRequest(workingDirectory, cmd, envVars, _executionEnvironment));
    }

    private async Task<string?> GetExecutionModule(string workingDirectory, bool useWrapper)
    {
        // The module may be null; in that case chmod gets an empty file name and FixSource
        // combines the directory with null.
        var executionModule = GradleUtils.GetGradleExecutionModule(useWrapper);
        await MakeFileExecutable(workingDirectory, _fileSystem.Path.GetFileName(executionModule ?? string.Empty));
        await FixSource(workingDirectory, executionModule);
        
        return executionModule;
    }

    private async Task<int> EvaluateJavaVersionInUse(string baseDirectory, string command)
    {
        var result = await _commandExecutor.ExecuteCommand(new CommandRequest(baseDirectory, command, _executionEnvironment));
        if (result.ExitCode != 0)
        {
            throw new PrerequisiteException("Could not evaluate the Java version: " + result.Error, ResolvingModuleType.Gradle);
        }

        // Only reached on exit code 0; GradleUtils.ParseJavaVersion extracts the number from the
        // result.
        return GradleUtils.ParseJavaVersion(result);
    }

    private async Task MakeFileExecutable(string path, string file)
    {
        // Windows has no execute bit to set, so no command is run there.
        if (_operatingSystemProvider.IsWindows())
        {
            return;
        }

        // Runs in the working directory with only the file name, so the script is resolved
        // relative to that directory.
        var result = await _commandExecutor.ExecuteCommand(new CommandRequest(path, "chmod u+x " + file, _executionEnvironment));
        if (result.ExitCode != 0)
        {
            // A chmod failure is only logged; the wrapper probe still runs and reports its own
            // result.
            _logger.Warning($"Failed to make the file at '{path}' executable for user '{_userContext.Username}': {result.Error}");
        }
        else
        {
            _logger.Debug($"Made the file {path} executable:{result.Output}");
        }
    }

    private async Task FixSource(string workDir, string? executionModule)
    {
        var filePath = _fileSystem.Path.Combine(workDir, executionModule!);
        // Runs only when the script exists and partial results are requested; otherwise the file
        // is left untouched.
        if (!_fileSystem.File.Exists(filePath) || !_scanArguments.ShouldResolvePartialResults)
        {
            return;
        }
        var content = await _fileSystem.ReadFileAsync(filePath, _logger, _cancellationToken);
        // For example, "#!/bin/sh\r\nexec java\r\n" becomes "#!/bin/sh\nexec java\n". The file is
        // written back only if that changed something.
        var updatedContent = content.Replace("\r\n", "\n");
        if (content != updatedContent)
        {
            await _fileSystem.WriteFileAsync(filePath, updatedContent, _cancellationToken);
        }
    }

    /// <summary>
    /// Returns true unless building the checkers or Check throws; any exception, not just
    /// PrerequisiteException, yields false. All three checkers run the same "&lt;module&gt;
    /// --version" command in the same directory and map. The first two use WrapperDownloadFail as
    /// their failure test and carry a SwitchGradleDownloadUrl fallback, the second with
    /// GRADLE_VERSION. The third treats any non-zero exit as failure and has no fallback.
    /// </summary>
    private async Task<bool> EnsureGradleWrapperIsInstalled(string workingDirectory, string? executionModule, IDictionary<string, string> envVars)
    {
        try
        {
            var command = executionModule + " --version";
            GradlePreRequisiteChecker preRequisiteChecker = new GradlePreRequisiteChecker(_logger,
                new[]
                {
                    _preRequisitesFactory.Create(command, CheckWrapperVersion(workingDirectory, envVars), WrapperDownloadFail,
                        new SwitchGradleDownloadUrl(_util, workingDirectory)), // For invalid checksum Url
                    _preRequisitesFactory.Create(command, CheckWrapperVersion(workingDirectory, envVars), WrapperDownloadFail,
                        new SwitchGradleDownloadUrl(_util, workingDirectory,
                            _environmentVariableProvider.GetEnvironmentVariable("GRADLE_VERSION"))),
                        // For invalid Zip file / file not found
                    _preRequisitesFactory.Create(command, CheckWrapperVersion(workingDirectory, envVars), output =>
                        output.ExitCode != 0, null)
                });

            var wrapperVersion = await preRequisiteChecker.Check();
            // A null version still counts as an installed wrapper; it only changes what is logged.
            if (wrapperVersion is null)
            {
                _logger.Warning("Could not check version from Gradle wrapper");
            }
            else
            {
                LogWrapperVersion(wrapperVersion);
            }
        }
        catch (PrerequisiteException)
        {
            return false;
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Emits one metric per readable wrapper version, with value 1, tagged with project, scan,
    /// tenant and the version string.
    /// </summary>
    private void LogWrapperVersion(string version)
    {
        ExtendedMetric metricWrapperVersion = new("GradleWrapperVersion")
        {
            Dimensions = new Dictionary<string, string>
            {
                {"ProjectId",_scanArguments.ProjectId.ToString()!},
                {"ScanId",_scanArguments.ScanId.ToString()!},
                {"TenantId",_scanArguments.TenantId},
                {"Version", version}
            },
            Measurements = new Dictionary<string, double>(),
            Type = MetricType.latency,
            Value = 1 
        };
        
        _logger.WriteMetric(metricWrapperVersion);
    }

    /// <summary>
    /// Examples: on Linux with no JAVA_HOME the result is "java -version". On Windows with
    /// JAVA_HOME "C:\jdk" it is "\"C:\jdk\bin\java.exe\" -version". The quotes keep paths with
    /// spaces together.
    /// </summary>
    private string GenerateJavaVersionCommand(string? currentJavaHome)
    {
        const string program = "java";
        string executable = _operatingSystemProvider.IsWindows() ? program + ".exe" : program;

        if (currentJavaHome is not null)
        {
            executable = _fileSystem.Path.Combine(currentJavaHome, "bin", executable);
        }

        if (_operatingSystemProvider.IsWindows())
        {
            executable = "\"" + executable + "\"";
        }

        return executable + " -version";
    }

    /// <summary>
    /// True only when all three hold: a non-zero exit, partial results requested, and stderr
    /// containing one of the four listed markers. Any other failure does not match this test.
    /// </summary>
    private bool WrapperDownloadFail(CommandResult output)
    {
        return output.ExitCode != 0 && _scanArguments.ShouldResolvePartialResults && 
               (output.Error.Contains("ZipException: zip file is empty")           // invalid gradle version in jar path
                || output.Error.Contains("UnknownHostException")                      // unable to download gradle wrapper jar
                || output.Error.Contains("FileNotFoundException")                     // no internet access
                || output.Error.Contains("Server returned HTTP response code: 401 for URL"));   // private url invalid token
    }
}
