/*
 * Decides which build environment a scan needs from its list of relative file paths. Any csproj,
 * vbproj or packages.config file yields exactly one NuGet environment, chosen by a feature flag
 * read once at construction. Otherwise none is returned. A nuget.config alone yields nothing,
 * because it is only checked against the manifests under its directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Logging.Abstractions.Interfaces;
using System.IO.Abstractions;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.Utils;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Extensions;
using Peldera.Infra;

namespace Peldera.SourceResolver.Nuget;

[ExcludeFromCodeCoverage]
internal sealed class NugetExecutionEnvironmentAnalyzer : IExecutionEnvironmentAnalyzer
{
    private readonly IExtendedLogger _logger;
    private readonly IFileSystem _fileSystem;
    private readonly IFeatureFlags _featureFlags;

    public NugetExecutionEnvironmentAnalyzer(IExtendedLogger logger, IFileSystem fileSystem, IFeatureFlagsProvider featureFlagsProvider)
    {
        _logger = logger;
        _fileSystem = fileSystem;
        // Flags are captured here, so a flag change after construction does not alter this
        // instance's choice.
        _featureFlags = featureFlagsProvider.GetFeatureFlags();
    }
        
    /// <inheritdoc />
    public Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths, string baseDirectory)
    {
        // Matches the file name exactly, ignoring case. Longest path first means the deepest
        // config directory is checked first.
        var files = relativeFilePaths
            .Where(s => _fileSystem.Path.GetFileName(s).Equals("nuget.config",
                StringComparison.InvariantCultureIgnoreCase))
            .OrderByDescending(s => s.Length);

        foreach (var nugetFile in files)
        {
            // A config at the root has an empty directory. Every manifest path starts with the
            // empty string, so it matches as soon as any manifest exists.
            var nugetFileDirectory = _fileSystem.Path.GetDirectoryName(nugetFile) ?? string.Empty;

            
            //similar to lowest common denominator path find, we are doing greedy search
            //nugetFile is sorted by the longest path first
            if (GetManifests(relativeFilePaths).Where(s => s.StartsWith(nugetFileDirectory)).Any())
                return SetupFeatureFlagBasedExecutionEnvironment();
        }

        // Manifests with no enclosing nuget.config still get the environment here. Legacy
        // packages.config files are checked last.
        if (GetManifests(relativeFilePaths).Any())
            return SetupFeatureFlagBasedExecutionEnvironment();

        if (GetLegacyManifestFiles(relativeFilePaths).Any())
            return SetupFeatureFlagBasedExecutionEnvironment();

        return Enumerable.Empty<ExecutionEnvironment>().ToTask();
    }

    private Task<IEnumerable<ExecutionEnvironment>> SetupFeatureFlagBasedExecutionEnvironment()
    {
        // Dotnet8 is chosen when the flag is on and Dotnet7 otherwise. The choice is logged before
        // a completed task is returned.
        if (_featureFlags.Dotnet8Enabled)
        {
            _logger.ExecutionEnvironmentAdded(ExecutionEnvironment.NugetDotnet8);
            return Task.FromResult(ExecutionEnvironment.NugetDotnet8.ToSingleItemArray().AsEnumerable());
        }

        _logger.ExecutionEnvironmentAdded(ExecutionEnvironment.NugetDotnet7);
        return Task.FromResult(ExecutionEnvironment.NugetDotnet7.ToSingleItemArray().AsEnumerable());
    }

    private static IEnumerable<string> GetManifests(IEnumerable<string> relativeFilePaths)
        => relativeFilePaths.Where(s => Constants.ManifestFilePattern.IsMatchingAnyPattern(s));

    private static IEnumerable<string> GetLegacyManifestFiles(IEnumerable<string> relativeFilePaths) =>
        relativeFilePaths.Where(s => Constants.LegacyManifestFilePattern.IsMatchingAnyPattern(s));
}
