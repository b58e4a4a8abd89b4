/*
 * Decides whether the npm 7 execution environment is needed for a set of scanned files. Only
 * package.json paths are considered, shortest path first, and they are consumed one at a time from
 * a shrinking list. A manifest inside a Unity "packages" folder is dropped together with every
 * manifest that shares or sits under its grandparent folder. A manifest that a yarn.lock alone
 * would claim is skipped. The first remaining manifest returns Npm7 as the only environment, and
 * if none remains the result is empty. Both results are already-completed tasks, with no
 * asynchronous work.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.FileSystem;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;

namespace Peldera.SourceResolver.Npm;

/// <summary>
/// Determines the execution environment for npm by analyzing the current environment.
/// </summary>
[ExcludeFromCodeCoverage]
internal sealed class NpmExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
{
    private const string UnityManifestFileName = "manifest.json";
    private readonly IFileSystem _fileSystem;
    private readonly IExtendedLogger _logger;

    public NpmExecutionEnvironmentAnalyzer(IFileSystem fileSystem, IExtendedLogger logger)
    {
        _fileSystem = fileSystem;
        _logger = logger;
    }

    /// <inheritdoc cref="IExecutionEnvironmentAnalyzer.GetExecutionEnvironment"/>
    public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        // The file name is lowercased and then compared ignoring case. Sorting by string length
        // tends to put shallower manifests first, so a Unity or root manifest is usually seen
        // before the files nested below it.
        var packageJsons = relativeFilePaths
            .Where(path => _fileSystem.Path.GetFileName(path).ToLower().EqualsIgnoreCase("package.json"))
            .OrderBy(s => s.Length)
            .ToList();

        while (packageJsons.Any())
        {
            var json = packageJsons.First();
            var workingDirectory = _fileSystem.Path.Combine(baseDirectory, _fileSystem.Path.GetDirectoryName(json) ?? string.Empty);
            // Example: for "Packages/com.foo/package.json" the working directory's parent is
            // "<base>/Packages". If manifest.json exists there, everything whose grandparent is
            // "Packages" or lies below it is removed.
            if (ExistsUnityManifestOnParentFolder(workingDirectory))
            {
                foreach (var package in packageJsons.Where(s => PathUtil.IsSameOrUnderDirectory(_fileSystem.Path, GetGrandParent(s), GetGrandParent(json))).ToList())
                {
                    packageJsons.Remove(package);
                }
            }
            else
            {
                var fullFilePath = _fileSystem.Path.Combine(baseDirectory, json);
                // A manifest claimed by yarn is removed and the loop moves on to the next one, so
                // another manifest can still select npm.
                if (!ShouldResolveFile(fullFilePath))
                {
                    packageJsons.Remove(json);
                    continue;
                }

                _logger.ExecutionEnvironmentAdded(ExecutionEnvironment.Npm7);
                return Task.FromResult<IEnumerable<ExecutionEnvironment>>(ExecutionEnvironment.Npm7.ToSingleItemArray());
            }
        }

        return Enumerable.Empty<ExecutionEnvironment>().ToTask();
    }

    /// <summary>
    /// Returns the directory two levels above a path, for example "a/b/package.json" gives "a".
    /// When there is no parent, the result is an empty string rather than null.
    /// </summary>
    private string GetGrandParent(string path)
    {
        return _fileSystem.Path.GetDirectoryName(_fileSystem.Path.GetDirectoryName(path) ?? string.Empty) ?? string.Empty;
    }

    private bool ExistsUnityManifestOnParentFolder(string pathDirectory)
    {
        var parentDirectory = _fileSystem.Path.GetDirectoryName(pathDirectory) ?? string.Empty;
        return _fileSystem.Path.GetFileName(parentDirectory).EqualsIgnoreCase("packages") && _fileSystem.File.Exists(_fileSystem.Path.Combine(parentDirectory, UnityManifestFileName));
    }

    /// <summary>
    /// Truth table: package-lock.json or npm-shrinkwrap.json present gives true; only yarn.lock
    /// present gives false; no lock file at all gives true.
    /// </summary>
    private bool ShouldResolveFile(string fullFilePath)
    {
        return _fileSystem.DoesFileExistInSameFolder(fullFilePath, "package-lock.json")
               || _fileSystem.DoesFileExistInSameFolder(fullFilePath, "npm-shrinkwrap.json")
               || !_fileSystem.DoesFileExistInSameFolder(fullFilePath, "yarn.lock");
    }
}
