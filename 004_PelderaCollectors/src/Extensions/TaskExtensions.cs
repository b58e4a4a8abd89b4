/*
 * Runs an async action over every item, with at most degreeOfParallelism actions in flight at
 * once.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Peldera.Collectors.Extensions
{
    public static class TaskExtensions
    {
        public static Task ParallelForEachAsync<T>(
            this IEnumerable<T> source,
            int degreeOfParallelism,
            System.Func<T, Task> action
        )
        {
            // The source is split into degreeOfParallelism partitions that each await their
            // actions one after another, so a degree of 4 allows at most four actions to run
            // together. WhenAll completes when every partition has finished and carries any
            // exceptions the actions threw.
            return Task.WhenAll(Partitioner.Create(source).GetPartitions(degreeOfParallelism).AsParallel().Select(
                async partition =>
                {
                    using (partition)
                    {
                        while (partition.MoveNext())
                        {
                            // An action that throws ends its own partition, so the rest of that
                            // partition's items are not processed, while other partitions carry
                            // on.
                            await action(partition.Current);
                        }
                    }
                }
            ));
        }
    }
}
