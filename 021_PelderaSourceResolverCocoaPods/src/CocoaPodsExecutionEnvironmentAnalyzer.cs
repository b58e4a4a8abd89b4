/*
 * Reports whether the CocoaPods execution environment is needed by looking only at the file names
 * of the given relative paths. If any name equals Podfile or Podfile.lock, ignoring case, it logs
 * the addition and returns a one-item sequence with ExecutionEnvironment.CocoaPods. Otherwise it
 * returns an empty sequence. No file is opened, and the result is wrapped in an already completed
 * task.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.Infra;

namespace Peldera.SourceResolver.CocoaPods;

[ExcludeFromCodeCoverage]
internal sealed class CocoaPodsExecutionEnvironmentAnalyzer
    : IExecutionEnvironmentAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    public CocoaPodsExecutionEnvironmentAnalyzer(
        IFileSystem fileSystem,
        IExtendedLogger logger)
    {
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        // Any() stops at the first match, so a single ios/podfile.LOCK is enough, and the
        // environment appears once however many Podfiles follow.
        var hasManifestFile = GetManifestFiles(relativeFilePaths).Any();
        if (hasManifestFile)
        {
            _logger.ExecutionEnvironmentAdded(ExecutionEnvironment.CocoaPods);
            return Task.FromResult(ExecutionEnvironment.CocoaPods.ToSingleItemArray().AsEnumerable());
        }

        return Enumerable.Empty<ExecutionEnvironment>().ToTask();
    }

    private IEnumerable<string> GetManifestFiles(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths
            .Where(filePath => 
                _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase(Constants.ManifestFileName) ||
                _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase(Constants.LockFileName)
            );
    }
}
