/*
 * Reports the CPAN execution environment when at least one given path is named cpanfile or
 * cpanfile.snapshot, ignoring case and directory.
 */
namespace Peldera.SourceResolver.Cpan;

using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using CommandExecution.ExecutionEnvironments;
using Infrastructure;
using Infrastructure.Utils;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using PackageManagersDomain.DependencyResolution;
using PackageManagersDomain.Extensions;

[ExcludeFromCodeCoverage]
public class CpanExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
{
    private IFileSystem _fileSystem;
    private IExtendedLogger _logger;

    public CpanExecutionEnvironmentAnalyzer(IFileSystem fileSystem, IExtendedLogger logger)
    {
        _fileSystem = fileSystem;
        _logger = logger;
    }

    /// <summary>
    /// Any stops at the first match, so one manifest is enough; with none, or an empty list, an
    /// empty completed task is returned and nothing is logged.
    /// </summary>
    public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        if (GetManifestFiles(relativeFilePaths).Any())
        {
            _logger.ExecutionEnvironmentAdded(ExecutionEnvironment.Cpan);
            return EnumerableExtensions.ToSingleItemArray(ExecutionEnvironment.Cpan).ToTask<IEnumerable<ExecutionEnvironment>>();
        }

        return Enumerable.Empty<ExecutionEnvironment>().ToTask();
    }

    private IEnumerable<string> GetManifestFiles(IEnumerable<string> relativeFilePaths)
    {
        // Matching uses the file name only, so sub/CPANFILE counts while cpanfile.bak does not.
        return relativeFilePaths.Where(filePath =>
            _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("cpanfile")
            || _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("cpanfile.snapshot"));
    }
}
