/*
 * Reports the sbt execution environment when any of the given paths has the file name build.sbt,
 * compared case-insensitively; otherwise it reports none. Only the file name is inspected, so a
 * build.sbt in any subfolder counts, and baseDirectory is not used. The work is synchronous and is
 * returned as an already completed task.
 */
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.IO.Abstractions;
using Peldera.SourceResolver.Infrastructure.Utils;

namespace Peldera.SourceResolver.Sbt;

[ExcludeFromCodeCoverage]
internal sealed class SbtExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
{
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;

    public SbtExecutionEnvironmentAnalyzer(IExtendedLogger logger, IFileSystem fileSystem)
    {
        _logger = logger;
        _fileSystem = fileSystem;
    }

    public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(
        IEnumerable<string> relativeFilePaths,
        string baseDirectory)
    {
        // For example, "mod/Build.SBT" gives the file name "build.sbt" after lowering and matches,
        // while "build.sbt.bak" does not.
        var isSbtFileFound = relativeFilePaths
            .Where(filePath => _fileSystem.Path.GetFileName(filePath).ToLower().EqualsIgnoreCase("build.sbt"))
            .ToList()
            .Any();
        if (isSbtFileFound)
        {
            // Logged only when sbt is detected; the empty result is returned silently.
            _logger.ExecutionEnvironmentAdded(ExecutionEnvironment.Sbt);
            return Task.FromResult(ExecutionEnvironment.Sbt.ToSingleItemArray().AsEnumerable());
        }

        return Enumerable.Empty<ExecutionEnvironment>().ToTask();
    }
}
