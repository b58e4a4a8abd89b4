/*
 * Picks the execution environments that a Gradle scan should run in, judged from the project's
 * build files, two feature flags and the Gradle wrapper's version. Paths that are not Gradle build
 * files yield an empty result. Otherwise the Maven environment is optionally added first. Then
 * exactly one Gradle environment follows: JDK 17 when that flag is on, JDK 8 for an old wrapper,
 * or JDK 11 by default. Each addition goes through a helper that logs it, and the results are
 * wrapped in completed tasks because nothing is awaited.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Gradle.Models;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;

namespace Peldera.SourceResolver.Gradle;

[ExcludeFromCodeCoverage]
internal sealed class GradleExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly Peldera.SourceResolver.Infrastructure.FeatureFlags.IFeatureFlags _featureFlags;
    private readonly IExtendedLogger _logger;
    private readonly GradleWrapperUtil _util;

    public GradleExecutionEnvironmentAnalyzer(IFileSystem fileSystem, IExtendedLogger logger,
        IFeatureFlagsProvider featureFlagsProvider)
    {
        _featureFlags = featureFlagsProvider.GetFeatureFlags();
        _util = new GradleWrapperUtil(fileSystem);
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths,
        string baseDirectory)
    {
        var executionEnvironments = new List<ExecutionEnvironment>();

        // Matches the file name only, ignoring case, so "Build.Gradle.kts" in any folder counts
        // but "build.gradle.bak" does not.
        var gradleFiles = relativeFilePaths.Where(s => _fileSystem.Path.GetFileName(s).ToLower().Equals("build.gradle") || _fileSystem.Path.GetFileName(s).ToLower().Equals("build.gradle.kts")).ToList();

        if (!gradleFiles.Any())
        {
            return Enumerable.Empty<ExecutionEnvironment>().ToTask<IEnumerable<ExecutionEnvironment>>();
        }

        // Maven is added alongside the Gradle environment chosen below, never instead of it.
        if (_featureFlags.MavenTemplateEnabled)
        {
            AddExecutionEnvironment(executionEnvironments, ExecutionEnvironment.Maven);
        }

        // The JDK 17 flag skips any inspection of the wrappers, so the result is Maven (if
        // enabled) plus Gradle7Jdk17.
        if (_featureFlags.SourceResolverJava17Enabled)
        {
            AddExecutionEnvironment(executionEnvironments, ExecutionEnvironment.Gradle7Jdk17);

            return Task.FromResult<IEnumerable<ExecutionEnvironment>>(executionEnvironments);
        }

        // Build files in folders without an installed wrapper do not affect the choice.
        foreach (var gradleFile in gradleFiles)
        {
            var workingDir = _fileSystem.Path.GetDirectoryName(_fileSystem.Path.Combine(baseDirectory, gradleFile));
            if (_util.IsWrapperInstalled(workingDir))
            {
                var gradleVersion = _util.EvaluateGradleVersionInUse(workingDir);
                // The first wrapper whose Gradle version is below the minimum ends the search with
                // JDK 8, even if other modules use newer wrappers.
                if (gradleVersion < Constants.MinGradleVersionForJavaAbove8)
                {
                    AddExecutionEnvironment(executionEnvironments, ExecutionEnvironment.Gradle7Jdk8);
                    return Task.FromResult<IEnumerable<ExecutionEnvironment>>(executionEnvironments);
                }
            }
        }

        // Reached when no wrapper is found or every wrapper meets the minimum version.
        AddExecutionEnvironment(executionEnvironments, ExecutionEnvironment.Gradle7Jdk11);

        return Task.FromResult<IEnumerable<ExecutionEnvironment>>(executionEnvironments);
    }

    /// <summary>
    /// Logs each environment before adding it, so the log lists the environments in result order.
    /// </summary>
    void AddExecutionEnvironment(ICollection<ExecutionEnvironment> executionEnvironments,
        ExecutionEnvironment executionEnvironment)
    {
        _logger.ExecutionEnvironmentAdded(executionEnvironment);

        executionEnvironments.Add(executionEnvironment);
    }
}
