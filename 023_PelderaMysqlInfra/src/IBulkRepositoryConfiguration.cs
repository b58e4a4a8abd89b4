/*
 * Parallelism, batch size, flush interval and retry settings for timed batching.
 */
namespace Peldera.MysqlInfra
{
    public interface IBulkRepositoryConfiguration
    {
        int DegreeOfParallelism { get; }

        int BatchSize { get; }

        int FlushIntervalInSeconds { get; }

        int Retries { get; set; }
    }
}
