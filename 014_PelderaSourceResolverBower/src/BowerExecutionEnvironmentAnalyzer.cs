/*
 * Tells the scan to use the Bower execution environment when at least one of the given paths names
 * a bower.json file; otherwise it returns an empty sequence. The match looks only at the file name
 * and ignores case, so "web/Bower.JSON" qualifies and the base directory plays no part.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using Peldera.Infra;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.Bower;

[ExcludeFromCodeCoverage]
internal sealed class BowerExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    public BowerExecutionEnvironmentAnalyzer(IFileSystem fileSystem, IExtendedLogger logger)
    {
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths,
        string baseDirectory)
    {
        var manifestFiles = GetManifestFiles(relativeFilePaths);
        if (manifestFiles.Any())
        {
            _logger.ExecutionEnvironmentAdded(ExecutionEnvironment.Bower);
            return Task.FromResult(ExecutionEnvironment.Bower.ToSingleItemArray().AsEnumerable());
        }

        return Enumerable.Empty<ExecutionEnvironment>().ToTask();
    }

    private IEnumerable<string> GetManifestFiles(IEnumerable<string> relativeFilePaths)
    {
        // GetFileName strips the directories, so only the last path segment is compared.
        return relativeFilePaths.Where(filePath => _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("bower.json"));
    }
}
