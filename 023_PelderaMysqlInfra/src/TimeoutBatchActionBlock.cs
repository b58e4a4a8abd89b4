/*
 * Groups items into arrays of a fixed size and runs an action on each array. A partial array is
 * flushed once no item has arrived for the timeout. Items pass through a block that restarts a
 * one-shot timer, then into a batch block, then into an action block running up to the given
 * degree of parallelism. Dispose completes this chain and waits for it to drain.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace Peldera.MysqlInfra
{
    public sealed class TimeoutBatchActionBlock<T> : IDisposable
    {
        private readonly Timer _triggerBatchTimer;
        private readonly TransformBlock<T, T> _resetTimerBlock;
        private readonly BatchBlock<T> _batchBlock;
        private readonly ActionBlock<T[]> _actionBlock;
        private readonly CancellationToken _cancellationToken;

        public TimeoutBatchActionBlock(int degreeOfParallelism, int batchSize, TimeSpan timeout, Action<T[]> action, CancellationToken cancellationToken = default)
        {
            _cancellationToken = cancellationToken;

            // The batch block buffers at most three batches' worth of items; with batchSize 100
            // that is 300, and further items wait upstream.
            _batchBlock = new BatchBlock<T>(
                batchSize,
                new GroupingDataflowBlockOptions { BoundedCapacity = batchSize * 3, CancellationToken = cancellationToken });

            _actionBlock = new ActionBlock<T[]>(
                action,
                new ExecutionDataflowBlockOptions { CancellationToken = cancellationToken, MaxDegreeOfParallelism = degreeOfParallelism });

            // Created with no due time, so it fires only after an item restarts it.
            _triggerBatchTimer = new Timer(_ => _batchBlock.TriggerBatch());
            _resetTimerBlock = new TransformBlock<T, T>(item =>
            {
                // Each item moves the flush to timeout after itself. Example: batchSize 100,
                // timeout 5 s, 250 items sent together give two full batches at once and the last
                // 50 five seconds later.
                _triggerBatchTimer.Change(timeout, Timeout.InfiniteTimeSpan);
                return item;
            });

            _resetTimerBlock.LinkTo(_batchBlock, new DataflowLinkOptions { PropagateCompletion = true });
            _batchBlock.LinkTo(_actionBlock, new DataflowLinkOptions { PropagateCompletion = true });
        }

        public async Task SendAsync(T item)
        {
            await _resetTimerBlock.SendAsync(item, _cancellationToken);
        }

        private async Task CompleteAndWait()
        {
            _resetTimerBlock?.Complete();

            if (_resetTimerBlock?.Completion != null)
                await _resetTimerBlock?.Completion;

            if (_batchBlock?.Completion != null)
                await _batchBlock?.Completion;

            if (_actionBlock?.Completion != null)
                await _actionBlock?.Completion;
        }

        public void Dispose()
        {
            // Completion propagates along the links, so waiting on all three blocks lets pending
            // items, including a final partial batch, reach the action and finish before the timer
            // is disposed. Cancelling the token stops the wait.
            CompleteAndWait().Wait(_cancellationToken);
            _triggerBatchTimer?.Dispose();
        }
    }
}
