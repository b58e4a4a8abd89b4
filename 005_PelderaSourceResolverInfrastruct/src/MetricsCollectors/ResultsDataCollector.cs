/*
 * Writes count-type metrics through the logger, each tagged with ProjectId, ScanId and TenantId
 * from the scan arguments fetched at construction. The manifest-level methods use BuildMetric,
 * which also adds the PackageManager and ManifestFile dimensions. The status method maps a status
 * name to the integer of the matching DependencyResolverStatus member and also records the name
 * itself as a dimension. Nothing is aggregated here: each call writes one metric immediately.
 */
using System.Collections.Generic;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Metrics;
using Peldera.Logging.Metrics.Extensions;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Infrastructure.MetricsCollectors;

public sealed class ResultsDataCollector : IResultsDataCollector
{
    private readonly IExtendedLogger _logger;
    private readonly IScanArguments _scanArguments;

    public ResultsDataCollector(IScanArgumentsProvider scanArgumentsProvider, IExtendedLogger logger)
    {
        _logger = logger;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public void CollectSimpleCounter(string metricName, int value)
    {
        // This metric has only the base dimensions and no manifest or package manager information.
        _logger.WriteMetric(new ExtendedMetric(metricName)
        {
            Value = value,
            Type = MetricType.Count,
            Dimensions = new Dictionary<string, string>
            {
                { "ProjectId", _scanArguments.ProjectId.ToString() },
                { "ScanId", _scanArguments.ScanId.ToString() },
                { "TenantId", _scanArguments.TenantId }
            }
        });
    }

    public void CollectCounterForManifestFile(string metricName, string manifestFile, int value, string packageManager)
    {
        var metric = BuildMetric(metricName, manifestFile, value, packageManager);
        _logger.WriteMetric(metric);
    }

    public void CollectResultStatusForManifestFile(string metricName, string manifestFile,
        string status, string packageManager)
    {
        // Any status not listed, null included, is recorded as ShouldNotBeResolved, while the raw status
        // string is still added as a dimension.
        int value = status switch
        {
            "FullResults" => (int)DependencyResolverStatus.FullResults,
            "PartialResults" => (int)DependencyResolverStatus.PartialResults,
            "FailedToResolve" => (int)DependencyResolverStatus.FailedToResolve,
            "ShouldNotBeResolved" => (int)DependencyResolverStatus.ShouldNotBeResolved,
            "UserExcluded" => (int)DependencyResolverStatus.UserExcluded,
            "PrivateArtifactoryInaccessible" => (int)DependencyResolverStatus.PrivateArtifactoryInaccessible,
            "PrerequisiteFailed" => (int)DependencyResolverStatus.PrerequisiteFailed,
            _ => (int)DependencyResolverStatus.ShouldNotBeResolved
        };
        // The metric value is the enum integer chosen above, so "PartialResults" is recorded as
        // (int)DependencyResolverStatus.PartialResults.
        var metric = BuildMetric(metricName, manifestFile, value, packageManager);
        metric.Dimensions.Add("DependencyResolverStatus", status);
        _logger.WriteMetric(metric);
    }

    /// <summary>
    /// The metric gets five dimensions; callers that add more keys must avoid these names, because
    /// Dictionary.Add rejects duplicates.
    /// </summary>
    private IMetric BuildMetric(string metricName, string manifestFile, int value, string packageManager)
    {
        return new ExtendedMetric(metricName)
        {
            Value = value,
            Type = MetricType.Count,
            Dimensions = new Dictionary<string, string>
            {
                { "ProjectId", _scanArguments.ProjectId.ToString() },
                { "PackageManager", packageManager },
                { "ScanId", _scanArguments.ScanId.ToString() },
                { "TenantId", _scanArguments.TenantId },
                { "ManifestFile", manifestFile }
            }
        };
    }
}
