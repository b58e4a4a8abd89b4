/*
 * Runs a given action on the first Dispose only. Interlocked.CompareExchange flips the flag
 * atomically, so concurrent or repeated calls skip the action. Any exception the action throws is
 * logged as a warning instead of being rethrown.
 */
using System;
using System.Threading;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.Infrastructure.Utils;

public sealed class Disposable : IDisposable
{
    /// <summary>
    /// Its action cannot throw, so the null logger is never used.
    /// </summary>
    public static readonly IDisposable Empty = new Disposable(() => { }, null);

    private int _isDisposedWhenNotZero;

    private readonly Action _disposeOperation;

    private readonly IExtendedLogger _logger;

    public Disposable(Action disposeOperation, IExtendedLogger logger)
    {
        _disposeOperation = disposeOperation;
        _logger = logger;
    }

    public void Dispose()
    {
        if (Interlocked.CompareExchange(ref _isDisposedWhenNotZero, 1, 0) != 0)
        {
            return;
        }

        try
        {
            _disposeOperation();
        }
        catch (Exception exception)
        {
            _logger.Warning("Could not perform the specified dispose operation due to an error", exception);
        }
    }
}
