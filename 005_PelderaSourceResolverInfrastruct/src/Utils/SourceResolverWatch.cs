/*
 * Process-wide elapsed-time clock that starts on the first read, so that read returns about 0 and
 * later reads measure from that moment. Double-checked locking keeps concurrent first reads from
 * starting two stopwatches.
 */
using System.Diagnostics;

namespace Peldera.SourceResolver.Infrastructure.Utils;

public class SourceResolverWatch
{
    private SourceResolverWatch()
    {
    }

    public static long ElapsedMilliseconds
    {
        get
        {
            if (_watch is not null)
            {
                return _watch.ElapsedMilliseconds;
            }

            lock (Mutex)
            {
                if (_watch is null)
                {
                    _watch = new Stopwatch();
                    _watch.Start();
                }
            }

            return _watch.ElapsedMilliseconds;
        }
    }

    private static Stopwatch _watch;

    private static readonly object Mutex = new();
}
