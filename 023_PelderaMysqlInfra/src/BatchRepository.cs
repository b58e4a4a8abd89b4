/*
 * Collects single entities into timed batches and writes each batch to MySQL with Entity Framework
 * bulk extensions, as insert-if-missing, merge or update. Each batch method hands its item to
 * TimeoutBatchBlockFactory, and the factory's callback runs the matching collection method. That
 * method removes in-memory duplicates with the caller's keyEquals and performs the bulk call in a
 * fresh DbContext. It repeats the attempt through ExecuteDbFunction and HandleFailedOperation
 * until it succeeds or the retry count runs out. Exceptions raised during an attempt are logged,
 * not thrown.
 */
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Metrics.Extensions;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Z.BulkOperations;
using Z.EntityFramework.Extensions;

namespace Peldera.MysqlInfra
{
    public sealed class BatchRepository
    {
        /// <summary>
        /// Number of attempts the batch methods pass to the collection methods; each failed attempt
        /// uses up one.
        /// </summary>
        private readonly int _bulkRetries;
        private readonly Func<DbContext> _dbContextFactory;
        private readonly TimeoutBatchBlockFactory _timeoutBatchBlockFactory;
        private readonly IExtendedLogger _logger;

        public BatchRepository(
            TimeoutBatchBlockFactory timeoutBatchBlockFactory,
            Func<DbContext> dbContextFactory,
            int bulkRetries,
            IExtendedLogger logger,
            IZlibLicense zlibLicense)
        {
            _dbContextFactory = dbContextFactory;
            _timeoutBatchBlockFactory = timeoutBatchBlockFactory;
            _bulkRetries = bulkRetries;
            _logger = logger;

            // The bulk-extension license is registered only when both name and key are present;
            // otherwise nothing is registered.
            if (!zlibLicense.Name.IsNullOrEmpty() && !zlibLicense.Key.IsNullOrEmpty())
            {
                LicenseManager.AddLicense(zlibLicense.Name, zlibLicense.Key);
            }

            _logger.Info($"Batch repository started");
        }

        /// <summary>
        /// The factory keys blocks by the delegate's method and T, so every call from this line
        /// shares one batching block per T. Each batch it collects reaches InsertIfNotExistAsync
        /// with the configured retry count.
        /// </summary>
        public async Task InsertBatchIfNotExistAsync<T>(T data, Func<T, IReadOnlyCollection<T>, bool> keyEquals)
            where T : class =>
            await _timeoutBatchBlockFactory.SendAsync(data, async batch => await InsertIfNotExistAsync(batch, keyEquals, _bulkRetries));

        public async Task UpsertBatchAsync<T>(T data, Func<T, IReadOnlyCollection<T>, bool> keyEquals, Action<T, T> updateLeftWithRightAction)
           where T : class =>
           await _timeoutBatchBlockFactory.SendAsync(data, batch =>
           {
               // The block takes a synchronous Action, so Wait holds the block's worker until the
               // upsert finishes, including its retries and the 4-second delays between them.
               UpsertAsync(batch, keyEquals, updateLeftWithRightAction, _bulkRetries).Wait();
           });

        public async Task InsertIfNotExistAsync<T>(IReadOnlyCollection<T> data, Func<T, IReadOnlyCollection<T>, bool> keyEquals, int retries)
            where T : class
        {
            // Trace with retries = 3: each failed attempt logs a warning, waits 4 seconds and
            // lowers the count to 2, then 1, then 0. At most three attempts run, and the loop then
            // ends without an exception. A count of 0 or less runs no attempt at all.
            while ((retries > 0) &&
                   !(await ExecuteDbFunction(data, async () =>
                     {
                         using (var context = _dbContextFactory.Invoke())
                         {
                             // Reassigning data keeps the deduplicated list, which the Debug count
                             // reports and any retry deduplicates again.
                             data = InMemoryDistinct(data, keyEquals);

                             await context.BulkInsertAsync(data, options => options.InsertIfNotExists = true);
                             await context.BulkSaveChangesAsync();
                             _logger.Debug($"{GetType()}.{nameof(BatchRepository)}.{nameof(InsertBatchIfNotExistAsync)} Inserted {nameof(data)}={data.Count} of {nameof(Type)}={typeof(T)}");
                         }
                     })))
                retries = await HandleFailedOperation(retries);
        }

        public async Task UpsertAsync<T>(IReadOnlyCollection<T> data, Func<T, IReadOnlyCollection<T>, bool> keyEquals, Action<T, T> updateLeftWithRightAction, int retries)
           where T : class
        {
            while ((retries > 0) &&
                   !(await ExecuteDbFunction(data, async () =>
                   {
                       using (var context = _dbContextFactory.Invoke())
                       {
                           // Duplicates are folded into their first occurrence before the merge,
                           // so the bulk merge sees one row per key.
                           data = InMemoryDistinctMerge(data, keyEquals, updateLeftWithRightAction);

                           await context.BulkMergeAsync(data);
                           await context.BulkSaveChangesAsync();
                           _logger.Debug($"{GetType()}.{nameof(BatchRepository)}.{nameof(UpsertAsync)} Upsert {nameof(data)}={data.Count} of {nameof(Type)}={typeof(T)}");
                       }
                   })))
                retries = await HandleFailedOperation(retries);
        }

        public async Task UpdateBatchAsync<T>(T data, Func<T, IReadOnlyCollection<T>, bool> keyEquals, Action<BulkOperation<T>> options = null)
            where T : class =>
            await _timeoutBatchBlockFactory.SendAsync(data, async batch => await UpdateAsync(batch, keyEquals, _bulkRetries, options));

        public async Task UpdateAsync<T>(IReadOnlyCollection<T> data, Func<T, IReadOnlyCollection<T>, bool> keyEquals, int retries, Action<BulkOperation<T>> options = null)
           where T : class
        {
            while ((retries > 0) &&
                   !(await ExecuteDbFunction(data, async () =>
                   {
                       using (var context = _dbContextFactory.Invoke())
                       {
                           data = InMemoryDistinct(data, keyEquals);

                           await context.BulkUpdateAsync(data, options);
                           _logger.Debug($"{GetType()}.{nameof(BatchRepository)}.{nameof(UpdateAsync)} Update {nameof(data)}={data.Count} of {nameof(Type)}={typeof(T)}");
                       }
                   })))
                retries = await HandleFailedOperation(retries);
        }

        /// <summary>
        /// keyEquals must say whether an item matches any item in the list kept so far. The first
        /// occurrence of each key is kept, in input order. Example: A1, B, A2 with equal A keys
        /// yields A1, B. Empty input yields an empty list.
        /// </summary>
        public static IReadOnlyCollection<T> InMemoryDistinct<T>(IReadOnlyCollection<T> memoryBatchData, Func<T, IReadOnlyCollection<T>, bool> keyEquals)
        {
            var memoryBatchDataDistinct = new List<T>();

            foreach (var memoryData in memoryBatchData)
            {
                if (!keyEquals(memoryData, memoryBatchDataDistinct))
                    memoryBatchDataDistinct.Add(memoryData);
            }

            return memoryBatchDataDistinct;
        }

        private static IReadOnlyCollection<T> InMemoryDistinctMerge<T>(IReadOnlyCollection<T> memoryBatchData, Func<T, IReadOnlyCollection<T>, bool> keyEquals, Action<T, T> updateLeftWithRightAction)
        {
            var memoryBatchDataDistinct = new List<T>();

            foreach (var memoryData in memoryBatchData)
            {
                // keyEquals is reused with a one-element array to find the position of the
                // matching kept item. A later duplicate is passed as the right argument, so
                // updateLeftWithRightAction can apply it to the kept left item.
                var index = memoryBatchDataDistinct.FindIndex(kept => keyEquals(memoryData, new[] { kept }));
                if (index < 0)
                    memoryBatchDataDistinct.Add(memoryData);
                else
                    updateLeftWithRightAction(memoryBatchDataDistinct[index], memoryData);
            }

            return memoryBatchDataDistinct;
        }

        /// <summary>
        /// Runs one attempt and reports whether the caller should stop retrying. It returns true
        /// after success or an ArgumentException, and false after a DbUpdateException or any other
        /// exception. Each error is logged with the caller's name from CallerMemberName.
        /// </summary>
        private async Task<bool> ExecuteDbFunction<T>(IReadOnlyCollection<T> data, Func<Task> function, [CallerMemberName] string callingFunction = "")
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                Ensure.NotNull(nameof(data), data);

                await function();
            }
            catch (DbUpdateException ex)
            {
                _logger.Error(
                    $"DbUpdateException in {GetType()}.{nameof(BatchRepository)}.{callingFunction}",
                    ex,
                    null);
                return false;
            }
            catch (ArgumentException ex)
            {
                _logger.Error(
                    $"ArgumentException in {GetType()}.{nameof(BatchRepository)}.{callingFunction}",
                    ex,
                    null);
                // Returning true ends the caller's retry loop, so an argument error is logged once
                // and never retried.
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(
                    $"Exception in {GetType()}.{nameof(BatchRepository)}.{callingFunction}",
                    ex,
                    null);
                return false;
            }
            finally
            {
                stopwatch.Stop();
            }

            // Reached only after a successful attempt, so the duration metric covers successful
            // operations only; the stopwatch was already stopped in finally.
            _logger
               .BuildMetric("DbActionDuration")
               .WithDimension("collector", $"{GetType()}.{callingFunction}")
               .WithMillisecondsValue(stopwatch.ElapsedMilliseconds)
               .Send();

            return true;
        }

        /// <summary>
        /// Logs the remaining count before lowering it, then waits a fixed 4 seconds. The returned
        /// value replaces the caller's retries.
        /// </summary>
        private async Task<int> HandleFailedOperation(int retries, [CallerMemberName] string callingFunction = "")
        {
            _logger.Warning($"{callingFunction} failed, trying again {nameof(retries)}={retries} left");

            await Task.Delay(TimeSpan.FromSeconds(4));

            return retries - 1;
        }
    }
}
