/*
 * Times an asynchronous operation with the shared SourceResolverWatch and writes the elapsed
 * milliseconds as a WallClockTimeMs metric through the logger, whether the operation succeeds or
 * throws. Each public method builds a metric with the ProjectId, ScanId and TenantId dimensions,
 * adds its own dimensions, and passes the delegate to CollectExecutionTime. The value is the
 * difference between two readings of the watch, so it covers only the awaited delegate. Exceptions
 * are logged at debug level and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Metrics;
using Peldera.Logging.Metrics.Extensions;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.Utils;

namespace Peldera.SourceResolver.Infrastructure.MetricsCollectors;

public sealed class ExecutionTimeCollector : IExecutionTimeCollector
{
    private readonly IExtendedLogger _logger;
    private readonly IScanArguments _scanArguments;

    public ExecutionTimeCollector(IScanArgumentsProvider scanArgumentsProvider, IExtendedLogger logger)
    {
        _logger = logger;
        // The provider is asked once, and every later metric reads its base dimension values from
        // this same object.
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public async Task<T> CollectExecutionTimeAsync<T>(Func<Task<T>> method, string metricName)
    {
        return await CollectExecutionTime(method, BuildMetric(metricName));
    }

    public async Task<T> CollectExecutionTimeForManifestFileAsync<T>(Func<Task<T>> method, string metricName,
        string manifestFile, string packageManager)
    {
        var metric = BuildMetric(metricName);
        // Dictionary.Add throws on a duplicate key, and these keys do not collide with the three
        // base keys that BuildMetric sets.
        metric.Dimensions.Add("ManifestFile", manifestFile);
        metric.Dimensions.Add("PackageManager", packageManager);
        return await CollectExecutionTime(method, metric);
    }

    public async Task<T> CollectExecutionTimeForManifestFileByFlowAsync<T>(Func<Task<T>> method, string component,
        string manifestFile, string packageManager, bool fallback = false)
    {
        var metric = BuildMetric(component);
        metric.Dimensions.Add("ManifestFile", manifestFile);
        metric.Dimensions.Add("PackageManager", packageManager);
        // The default (fallback false) gives Flow "Normal"; passing true gives "Fallback".
        var flow = !fallback ? "Normal" : "Fallback";
        metric.Dimensions.Add("Flow", flow);
        return await CollectExecutionTime(method, metric);
    }

    public async Task<T> CollectExecutionTimeForPackageManagerAsync<T>(Func<Task<T>> method, string metricName,
        Dictionary<string, string> dimensions)
    {
        var metric = BuildMetric(metricName);
        // A null map is skipped, so the metric carries only the three base dimensions.
        if (dimensions is not null)
        {
            metric.Dimensions.AddRange(dimensions);
        }

        return await CollectExecutionTime(method, metric);
    }

    public Task<T> CollectExecutionTimeForPackageManagerSyncAsync<T>(Func<Task<T>> method, string metricName)
    {
        // The task is returned without awaiting, and the metric has only the base dimensions, the
        // same as CollectExecutionTimeAsync.
        return CollectExecutionTimeAsync(method, metricName);
    }

    private IMetric BuildMetric(string metricName)
    {
        // Every metric starts with the same three base keys, so callers must not add ProjectId,
        // ScanId or TenantId again.
        return new ExtendedMetric(metricName)
        {
            Dimensions = new Dictionary<string, string>
            {
                { "ProjectId", _scanArguments.ProjectId.ToString() },
                { "ScanId", _scanArguments.ScanId.ToString() },
                { "TenantId", _scanArguments.TenantId }
            },
            Measurements = new Dictionary<string, double>()
        };
    }

    private async Task<T> CollectExecutionTime<T>(Func<Task<T>> method, IMetric metric)
    {
        // Both readings come from the same watch, for example a start of 1200 and an end of 1450,
        // which records a Value of 250.
        var startTime = SourceResolverWatch.ElapsedMilliseconds;
        try
        {
            var value = await method();
            WriteExecutionTimeMetricInMilliseconds(metric, startTime);
            return value;
        }
        catch (Exception ex)
        {
            // Failed calls are timed as well, so slow failures still appear in the metrics;
            // "throw;" keeps the original stack trace.
            WriteExecutionTimeMetricInMilliseconds(metric, startTime);
            _logger.Debug("Unhandled exception!", ex);
            throw;
        }
    }

    private void WriteExecutionTimeMetricInMilliseconds(IMetric metric, long startTime)
    {
        metric.Value = SourceResolverWatch.ElapsedMilliseconds - startTime;
        metric.Type = MetricType.WallClockTimeMs;
        _logger.WriteMetric(metric);
    }
}
