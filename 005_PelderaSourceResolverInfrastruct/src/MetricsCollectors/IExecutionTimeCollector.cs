/*
 * Each method runs the supplied asynchronous function, returns a Task of the same result type and
 * records its duration under a metric name. The variants attach extra context: a manifest file and
 * package manager, a component with a fallback flag, or arbitrary dimension pairs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Infrastructure.MetricsCollectors
{
    public interface IExecutionTimeCollector
    {
        Task<T> CollectExecutionTimeAsync<T>(Func<Task<T>> method, string metricName);
        Task<T> CollectExecutionTimeForManifestFileAsync<T>(Func<Task<T>> method, string metricName, string manifestFile, string packageManager);
        Task<T> CollectExecutionTimeForManifestFileByFlowAsync<T>(Func<Task<T>> method, string component, string manifestFile, string packageManager, bool fallback=false);
        Task<T> CollectExecutionTimeForPackageManagerAsync<T>(Func<Task<T>> method, string metricName, Dictionary<string, string> dimensions);
        Task<T> CollectExecutionTimeForPackageManagerSyncAsync<T>(Func<Task<T>> method, string metricName);
    }
}
