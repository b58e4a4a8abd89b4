/*
 * Collects the whole output of source resolution, scan metadata, analyzed files, per-manifest
 * dependency results and container results, with empty defaults so no collection starts null.
 * LogResults derives timing and counts from these and writes them twice: a finish message with a
 * text summary and a structured object, then an info line with a clock-style duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.Extensions;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.PackageManagersDomain.Models.ContainerScan;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Newtonsoft.Json;

namespace Peldera.SourceResolver.PackageManagersDomain.Models;

public sealed class SourceResolverResult
{
    public ScanMetadata ScanMetadata { get; set; } = new ();
    public IReadOnlyCollection<FileMetadata> AnalyzedFiles { get; set; } = new List<FileMetadata>();
    public IReadOnlyCollection<DependencyResolutionResult> DependencyResolutionResults { get; set; } = 
        new List<DependencyResolutionResult>();
    [JsonConverter(typeof(ContainerResolutionResultConverter))]
    public ContainerResolutionResult ContainerResolutionResults { get; set; } = new (null, null);
}

public static class SourceResolverResultExtensions
{
    public static void LogResults(this SourceResolverResult result, IExtendedLogger logger)
    {
        // An unset end time falls back to the current UTC time, so a running scan logs its elapsed
        // time so far.
        var endTime = result.ScanMetadata.EndTime ?? DateTime.UtcNow;
        var duration = endTime - result.ScanMetadata.StartTime;
        var analyzed = result.AnalyzedFiles.Count;
        // Flattens the dependencies of every manifest result, so this counts dependencies, not
        // manifests.
        var dependencyCount = result.DependencyResolutionResults.SelectMany(r => r.GetDependencies()).Count();
        // One result per manifest, so the result count is the manifest count.
        var manifestCount = result.DependencyResolutionResults.Count;
        var containerDependencyCount = result.ContainerResolutionResults.CountContainerPackages();
        var containerFileCount = result.ContainerResolutionResults.ImagePaths.Count;
        logger.FinishMessage("dependency resolution",
                             nameof(LogResults),
                             $"Dependency resolution took {duration.TotalMilliseconds:N}ms ({analyzed} analyzed files, {dependencyCount} dependencies " +
                             $"in {manifestCount} manifest files and {containerDependencyCount} dependencies in {containerFileCount} container files)",
                             new
                             {
                                 result.ScanMetadata.ScanArguments.EnvironmentVariables,
                                 result.ScanMetadata.ScanArguments.ExcludePatterns,
                                 result.ScanMetadata.ScanArguments.ScanId,
                                 AnalyzedFiles = analyzed,
                                 DependencyCount = dependencyCount,
                                 ManifestCount = manifestCount,
                                 ContainerDependencyCount = containerDependencyCount,
                                 ContainerFileCount = containerFileCount,
                                 result.ScanMetadata.ScanPath,
                                 result.ScanMetadata.StartTime,
                                 EndTime = endTime,
                                 Duration = duration
                             });

        // Shows hours, minutes, seconds and hundredths; for example 1 h 2 min 3.456 s gives
        // "01:02:03.45" because 456 / 10 is 45 in integer division. Hours excludes whole days, so
        // 25 hours shows as 01.
        var durationDisplay = $"The resolution took: {duration.Hours:00}:{duration.Minutes:00}:{duration.Seconds:00}.{duration.Milliseconds / 10:00}";
        // Duration() takes the absolute value, so an end before the start still logs positive
        // seconds.
        var durationSpentInSeconds = new { DurationSeconds = duration.Duration().TotalSeconds }; 
        logger.Info(durationDisplay, durationSpentInSeconds);
    }
}
