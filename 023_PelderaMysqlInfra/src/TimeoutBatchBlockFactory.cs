using Peldera.MysqlInfra.Interfaces;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Peldera.MysqlInfra
{
    /// <summary>
    /// Keeps one batching block per pair of delegate method and item type, and disposes them in
    /// reverse order of creation.
    /// </summary>
    public sealed class TimeoutBatchBlockFactory : ITimeoutBatchBlockFactory, IDisposable
    {
        private readonly object _lockObject = new object();
        private readonly IBulkRepositoryConfiguration _configuration;
        private readonly CancellationToken _cancellationToken;
        private readonly Dictionary<(MethodInfo, Type), object> _timeoutBatchBlocks;
        private readonly Stack<Action> _disposeFunctions;

        public TimeoutBatchBlockFactory(IBulkRepositoryConfiguration configuration, CancellationToken cancellationToken)
        {
            _configuration = configuration;
            _cancellationToken = cancellationToken;
            _timeoutBatchBlocks = new Dictionary<(MethodInfo, Type), object>();
            _disposeFunctions = new Stack<Action>();
        }

        private TimeoutBatchActionBlock<T> GetOrCreateTimeoutBatchBlock<T>(Action<T[]> func)
        {
            lock (_lockObject)
            {
                // The key is the delegate's method with T. Each lambda compiles to its own method,
                // so each call site gets its own block.
                var key = (func.Method, typeof(T));

                // A later callback from the same call site reuses the block built with the first
                // callback, so only that first delegate is ever run.
                if (_timeoutBatchBlocks.ContainsKey(key))
                return (TimeoutBatchActionBlock<T>)_timeoutBatchBlocks[key];

                var timeoutBatchBlock = new TimeoutBatchActionBlock<T>(
                    _configuration.DegreeOfParallelism,
                    _configuration.BatchSize,
                    TimeSpan.FromSeconds(_configuration.FlushIntervalInSeconds),
                    func,
                    _cancellationToken);

                _timeoutBatchBlocks.Add(key, timeoutBatchBlock);
                _disposeFunctions.Push(timeoutBatchBlock.Dispose);

                return timeoutBatchBlock;
            }
        }

        public async Task SendAsync<T>(T data, Action<IReadOnlyCollection<T>> bulkInsert)
            where T : class =>
            await GetOrCreateTimeoutBatchBlock<T>(
                bulkInsert)
                .SendAsync(data);

        /// <summary>
        /// Each block's Dispose waits for its queue to drain, so this call can block until all
        /// pending writes finish.
        /// </summary>
        public void Dispose()
        {
            while (_disposeFunctions.Count > 0)
                _disposeFunctions.Pop()();
        }
    }
}
