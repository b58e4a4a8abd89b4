/*
 * Tells whether a scan needs the SwiftPM environment by looking at Package.swift and
 * Package.resolved files among the given paths. The first manifest that is not a lone
 * Package.resolved makes it return SwiftPm as the single environment; otherwise it returns none. A
 * Package.resolved with no Package.swift beside it is skipped, matching the resolver, which reads
 * such files without running a command.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.SwiftPm;

[ExcludeFromCodeCoverage]
internal sealed class SwiftPmExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
{
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    public SwiftPmExecutionEnvironmentAnalyzer(IFileSystem fileSystem, IExtendedLogger logger)
    {
        _logger = logger;
        _fileSystem = fileSystem;
    }

    /// <summary>
    /// Stops at the first qualifying manifest, so SwiftPm is reported at most once.
    /// </summary>
    public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        var swiftPmFlavouredManifests = GetManifests(relativeFilePaths);

        foreach (var manifest in swiftPmFlavouredManifests)
        {
            var absoluteFilePath = _fileSystem.Path.Combine(baseDirectory, manifest);

            var packageResolvedPath = GetSiblingFile(absoluteFilePath, "Package.resolved");

            // Equality is an exact string comparison, so it holds only when the manifest itself is
            // the Package.resolved that exists on disk.
            if (absoluteFilePath == packageResolvedPath && !PackageSwiftExists(absoluteFilePath))
            {
                continue;
            }

            _logger.ExecutionEnvironmentAdded(ExecutionEnvironment.SwiftPm);

            return Task.FromResult<IEnumerable<ExecutionEnvironment>>(ExecutionEnvironment.SwiftPm.ToSingleItemArray());
        }

        return Enumerable.Empty<ExecutionEnvironment>().ToTask();
    }

    private IEnumerable<string> GetManifests(IEnumerable<string> relativeFilePaths)
    {
        return relativeFilePaths.Where(filePath => _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("Package.swift") ||
                                                   _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("Package.resolved"));
    }

    private bool PackageSwiftExists(string manifestRelativePath)
    {
        return !string.IsNullOrWhiteSpace(GetSiblingFile(manifestRelativePath, "Package.swift"));
    }

    /// <summary>
    /// Returns the full path of targetFile in the same folder, or null when the path has no folder
    /// part or that file does not exist.
    /// </summary>
    private string GetSiblingFile(string manifestFilePath, string targetFile)
    {
        var folderPath = _fileSystem.Path.GetDirectoryName(manifestFilePath);

        if (folderPath == null)
        {
            return null;
        }

        var packageSwiftFile = _fileSystem.Path.Combine(folderPath, targetFile);

        if (!_fileSystem.File.Exists(packageSwiftFile))
        {
            return null;
        }

        return packageSwiftFile;
    }
}
