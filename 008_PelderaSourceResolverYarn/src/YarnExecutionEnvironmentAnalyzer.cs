/*
 * Reports Yarn as an execution environment when any scanned path is a yarn.lock with a
 * package.json beside it, and logs the addition; otherwise it returns an empty list. Both outcomes
 * are returned as already-completed tasks.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using Autofac;
using Peldera.Infra;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;

namespace Peldera.SourceResolver.Yarn;

[ExcludeFromCodeCoverage]
internal sealed class YarnExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    public YarnExecutionEnvironmentAnalyzer(IFileSystem fileSystem, IExtendedLogger logger)
    {
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(
        IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var yarnPaths = relativeFilePaths.Where(s => ValidYarnLock(baseDirectory, s))
            .OrderBy(p => p.Length)
            .ToList();
        // One matching lock is enough, and Yarn is reported once however many locks qualify.
        if (yarnPaths.Any())
        {
            _logger.ExecutionEnvironmentAdded(ExecutionEnvironment.Yarn);
            return Task.FromResult<IEnumerable<ExecutionEnvironment>>(ExecutionEnvironment.Yarn.ToSingleItemArray());
        }

        return Enumerable.Empty<ExecutionEnvironment>().ToTask();
    }

    /// <summary>
    /// The file name must be yarn.lock in any letter case, and package.json must exist in the same
    /// directory under baseDirectory. Example: "web/Yarn.lock" checks
    /// &lt;base&gt;/web/package.json.
    /// </summary>
    private bool ValidYarnLock(string baseDirectory, string path) =>
        _fileSystem.Path.GetFileName(path).EqualsIgnoreCase("yarn.lock")
        && _fileSystem.File.Exists(_fileSystem.Path.Combine(baseDirectory,
            _fileSystem.Path.GetDirectoryName(path) ?? string.Empty, "package.json"));
}
