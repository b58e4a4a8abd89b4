/*
 * Picks the Gemfile entries from the listed paths and checks each one against a sibling lock file.
 * The lock path is either null or ends in Gemfile.lock, while the manifest path ends in a name
 * equal to Gemfile ignoring case. The two never compare equal, so the first Gemfile returns the
 * result. The method does no asynchronous work and wraps its answer in a completed task.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Abstractions;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.SourceResolver.Infrastructure.Utils;

namespace Peldera.SourceResolver.RubyGems;

/// <summary>
/// Reports the RubyGems environment as soon as one Gemfile is found, with or without a sibling
/// Gemfile.lock; otherwise reports none.
/// </summary>
[ExcludeFromCodeCoverage]
internal sealed class RubyExecutionEnvironmentAnalyzer(
    IFileSystem fileSystem,
    IExtendedLogger logger) : IExecutionEnvironmentAnalyzer
{
    private readonly IFileSystem _fileSystem = fileSystem;
    private readonly IExtendedLogger _logger = logger;

    public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(
        IEnumerable<string> relativeFilePaths,
        string baseDirectory)
    {
        var manifests = GetManifests(relativeFilePaths);

        foreach (var relativeFilePath in manifests)
        {
            var fullManifestPath = _fileSystem.Path.Combine(baseDirectory, relativeFilePath);

            var lockFilePath = GetLockFilePath(fullManifestPath);

            if (fullManifestPath != lockFilePath)
            {
                _logger.ExecutionEnvironmentAdded(ExecutionEnvironment.RubyGems);
                // Returns a one-item sequence and stops scanning the remaining manifests.
                return Task.FromResult(ExecutionEnvironment.RubyGems.ToSingleItemArray<ExecutionEnvironment>().AsEnumerable());
            }
        }

        // Reached only when the input holds no file named Gemfile.
        return Enumerable.Empty<ExecutionEnvironment>().ToTask();
    }

    /// <summary>
    /// Compares only the file name, ignoring case, so "gemfile" matches and "Gemfile.lock" does
    /// not.
    /// </summary>
    private IEnumerable<string> GetManifests(IEnumerable<string> relativeFilePaths)
    {
        return from filePath in relativeFilePaths
               where _fileSystem.Path.GetFileName(filePath).EqualsIgnoreCase("Gemfile")
               select filePath;
    }

    /// <summary>
    /// Returns the sibling Gemfile.lock path only when that file exists, otherwise null.
    /// </summary>
    private string? GetLockFilePath(string manifestFilePath)
    {
        var directory = _fileSystem.Path.GetDirectoryName(manifestFilePath) ?? string.Empty;
        var lockFile = _fileSystem.Path.Combine(directory, "Gemfile.lock");

        if (!_fileSystem.File.Exists(lockFile))
        {
            return null;
        }

        return lockFile;
    }
}
