/*
 * Wraps task handling: synchronous waiting, WhenAll/WhenAny as extensions, runs whose exceptions
 * go to an optional handler, periodic loops stopped by a cancellation token, and timeouts. The
 * periodic loops use IgnoreTaskCanceledException so that cancelling during the wait ends them
 * normally instead of faulting them.
 */
namespace Peldera.Infra
{
    public static class TaskExtensions
    {
        public static void Await(this Task task)
        {
            Ensure.NotNull(nameof(task), task);

            // GetAwaiter().GetResult() blocks the calling thread and rethrows the task's own
            // exception rather than an AggregateException.
            task.GetAwaiter().GetResult();
        }
        public static TResult Await<TResult>(this Task<TResult> task)
        {
            Ensure.NotNull(nameof(task), task);

            return task.GetAwaiter().GetResult();            
        }

        public static async Task WhenAllAsync(this IEnumerable<Task> tasks)
        {
            Ensure.NotNull(nameof(tasks), tasks);

            await Task.WhenAll(tasks);
        }

        public static async Task<IReadOnlyCollection<TResult>> WhenAllAsync<TResult>(this IEnumerable<Task<TResult>> tasks)
        {
            Ensure.NotNull(nameof(tasks), tasks);

            return await Task.WhenAll(tasks);
        }

        public static async Task WhenAnyAsync(this IEnumerable<Task> tasks)
        {
            Ensure.NotNull(nameof(tasks), tasks);

            // Only waits for the first task to finish; that task's exception, if any, is not
            // rethrown here.
            await Task.WhenAny(tasks);
        }

        public static async Task<Task<TResult>> WhenAnyAsync<TResult>(this IEnumerable<Task<TResult>> tasks)
        {
            Ensure.NotNull(nameof(tasks), tasks);

            // Returns the first finished task itself, so the caller must await it to get its
            // result or exception.
            return await Task.WhenAny(tasks);
        }

        /// <summary>
        /// Exceptions go to exceptionHandle, or are dropped when it is null, so the returned task
        /// completes normally unless the handler throws.
        /// </summary>
        public static Task Run(Func<Task> actionAsync, Action<Exception> exceptionHandle = null)
        {
            Ensure.NotNull(nameof(actionAsync), actionAsync);

            return Task.Run(
                async () =>
                {
                    try
                    {
                        await actionAsync();
                    }
                    catch (Exception exception)
                    {
                        exceptionHandle?.Invoke(exception);
                    }
                });
        }

        private static Task<TResult> Run<TResult>(Func<TResult> function, Action<Exception> exceptionHandle = null)
        {
            Ensure.NotNull(nameof(function), function);

            return Task.Run(
                () =>
                {
                    try
                    {
                        return function();
                    }
                    catch (Exception exception)
                    {
                        exceptionHandle?.Invoke(exception);
                        return default;
                    }
                });
        }

        public static Task RunPeriodic(
                    Func<Task> actionAsync,
                    TimeSpan interval,
                    CancellationToken cancellationToken = default,
                    Action<Exception> exceptionHandle = null)
        {
            Ensure.NotNull(nameof(actionAsync), actionAsync);

            return Task.Run(
                async () =>
                {
                    // The token is checked only between iterations. The wait starts after the
                    // action ends, so a 2 s action with a 5 s interval starts about every 7 s; a
                    // failing iteration is reported and the loop goes on.
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        try
                        {
                            await actionAsync();
                        }
                        catch (Exception exception)
                        {
                            exceptionHandle?.Invoke(exception);
                        }

                        // Cancellation during the delay is swallowed so the loop exits through the
                        // while condition and the returned task completes instead of being
                        // canceled.
                        await Task.Delay(interval, cancellationToken).IgnoreTaskCanceledException();
                    }
                });
        }

        public static Task IgnoreTaskCanceledException(this Task task)
        {
            Ensure.NotNull(nameof(task), task);

            // The continuation rethrows a fault of the task through Await but finishes normally
            // when the task was canceled.
            return task.ContinueWith( _ => { if (!task.IsCanceled) { Await(_); } }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        public static Task<T> RunPeriodicUntilAsync<T>(
            Func<Task<T>> actionAsync,
            TimeSpan interval,
            CancellationToken cancellationToken = default,
            Func<T, bool> until = null,
            long maxRetries = -1)
        {
            Ensure.NotNull(nameof(actionAsync), actionAsync);

            if (until == null)
            {
                until = (T _) => false;
            }
            
            return Task.Run(
                async () =>
                {
                    T result;
                    // The loop body always runs at least once, and the delay follows every call,
                    // including the one whose result satisfies until.
                    do
                    {
                        // Exceptions are not ignored
                        result = await actionAsync();
                        // maxRetries counts calls: 3 gives three calls. The default -1, and
                        // likewise 0, is decremented past 0 and never equals it, so no limit
                        // applies.
                        maxRetries--;
                        await Task.Delay(interval, cancellationToken).IgnoreTaskCanceledException();
                    }
                    while (!cancellationToken.IsCancellationRequested && maxRetries != 0 && !until(result));
                    return result;
                });
        }

        public static async Task TimeoutTask(this Task task, TimeSpan timeout, CancellationToken cancellationToken = default)
        {
            // If the delay wins, or the token cancels it first, a TimeoutException is thrown and
            // the original task is left running.
            if (await Task.WhenAny(task, Task.Delay(timeout, cancellationToken)) != task)
            {
                throw new TimeoutException(
                    "The function has taken longer than the maximum time allowed." +
                    $"{nameof(timeout)}={timeout}");
            }

            await task;
        }

        public static async Task<T> TimeoutTask<T>(this Task<T> task, TimeSpan timeout, CancellationToken cancellationToken = default)
        {
            await ((Task)task).TimeoutTask(timeout, cancellationToken);
            return await task;
        }
    }
}
