/*
 * Reports the GoModules execution environment when any given path has a file name of go.mod or
 * go.sum, compared case-insensitively with the directory part ignored, and reports no environment
 * otherwise.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;

namespace Peldera.SourceResolver.GoModules;

[ExcludeFromCodeCoverage]
internal sealed class GoModulesExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    public GoModulesExecutionEnvironmentAnalyzer(IFileSystem fileSystem, IExtendedLogger logger)
    {
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(
        IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        // Materialized once, so the filter runs a single pass before the emptiness check.
        var manifestFiles = GetManifestFiles(relativeFilePaths).ToArray();
        if (manifestFiles.Any())
        {
            _logger.ExecutionEnvironmentAdded(ExecutionEnvironment.GoModules);
            // The environment appears at most once, however many Go files are present; for
            // ["a/go.mod", "b/go.sum"] the result is just GoModules.
            return Task.FromResult<IEnumerable<ExecutionEnvironment>>(ExecutionEnvironment.GoModules.ToSingleItemArray());
        }

        // No log entry is written here, so only the positive case is logged.
        return Enumerable.Empty<ExecutionEnvironment>().ToTask();
    }

    private IEnumerable<string> GetManifestFiles(IEnumerable<string> relativeFilePaths)
        => relativeFilePaths.Where(filePath =>
            _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("go.mod") ||
            _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("go.sum"));
}
