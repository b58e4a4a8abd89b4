/*
 * Decides whether a scan needs the Docker execution environment. Docker is reported only when
 * container scanning is enabled and either the scan arguments list container images or a relative
 * path matches the Dockerfile* pattern. In every other case the result is an empty sequence.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;

namespace Peldera.SourceResolver.Docker;

[ExcludeFromCodeCoverage]
internal sealed class DockerExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
{
    private readonly IExtendedLogger _logger;
    private readonly IScanArguments _scanArguments;

    public DockerExecutionEnvironmentAnalyzer(IScanArgumentsProvider scanArgumentsProvider, IExtendedLogger logger)
    {
        _logger = logger;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        if (!_scanArguments.EnableContainerScan)
        {
            return Enumerable.Empty<ExecutionEnvironment>().ToTask();
        }

        // The `?.Count > 0` check is false for a null list, so a null list falls through to the
        // file check. Explicit images short-circuit the file matching.
        if (_scanArguments.ContainersImages?.Count > 0 || GetManifests(relativeFilePaths).Any())
        {
            _logger.ExecutionEnvironmentAdded(ExecutionEnvironment.Docker);
            return Task.FromResult<IEnumerable<ExecutionEnvironment>>(ExecutionEnvironment.Docker.ToSingleItemArray());
        }

        return Enumerable.Empty<ExecutionEnvironment>().ToTask();
    }

    private static IEnumerable<string> GetManifests(IEnumerable<string> relativeFilePaths)
    {
        // The filter is lazy, so the Any() above stops at the first matching path.
        return relativeFilePaths.Where(filePath => Constants.ContainerScanFilePattern.IsMatchingAnyPattern(filePath));
    }
}
