/*
 * Times one action: a tracker holds a stopwatch, a list of named samples and a context carrying a
 * new correlation id, status and final elapsed time. StartTracking must run before TakeSample or
 * StopTracking, which throw otherwise.
 */
using System.Diagnostics;

namespace Peldera.Infra;

public sealed class ActionPerformanceTracker
{
    private readonly List<TrackingSample> _samples = new();
    private readonly object _sampleLock = new();
    private readonly PerformanceTrackingContext _trackingContext;
    /// <summary>
    /// Null until StartTracking; IsRunning treats null as not running.
    /// </summary>
    private Stopwatch _stopwatch;

    public IPerformanceTrackingContext TrackingContext => _trackingContext;

    public ActionPerformanceTracker(string actionId, object actionMetadata = null)
    {
        _trackingContext = new PerformanceTrackingContext
        {
            Status        = ActionStatus.Started,
            CorrelationId = Guid.NewGuid(),
            ActionId      = actionId,
            Metadata      = actionMetadata,
        };
    }

    public static ActionPerformanceTracker StartNewTracker(string actionId, object actionMetadata = null)
    {
        var tracker = new ActionPerformanceTracker(actionId, actionMetadata);
        tracker.StartTracking();
        return tracker;
    }

    public void StartTracking()
    {
        if (IsRunning())
        {
            throw new InvalidOperationException("Tried to start an already running tracker");
        }

        // After StopTracking the tracker can be started again; earlier samples are kept.
        _stopwatch = Stopwatch.StartNew();
    }

    public TrackingSample TakeSample(string sampleName)
    {
        // Only sampling is locked, so concurrent TakeSample calls append in order and each
        // measures against the last added sample.
        lock (_sampleLock)
        {
            if (!IsRunning())
            {
                throw new InvalidOperationException("Tried to sample non-running tracker");
            }

            // The first sample is measured by the stopwatch from start, later ones by wall-clock
            // time since the previous sample: samples at 100 ms and 250 ms get intervals of 100
            // and 150 ms.
            TimeSpan interval = _samples.None()
                ? _stopwatch.Elapsed
                : DateTime.UtcNow - _samples.Last().SampleTaken;

            // TimeFromStart counts from the context's StartTime, which is set when the tracker is
            // constructed, not when tracking starts.
            var sample = new TrackingSample(sampleName, interval, TrackingContext.StartTime);
            _samples.Add(sample);
            return sample;
        }
    }

    public void StopTracking(ActionStatus status)
    {
        if (!IsRunning())
        {
            throw new InvalidOperationException("Tried to stop non-running tracker");
        }

        _stopwatch.Stop();
        // The cast truncates, so 12.9 ms is stored as 12.
        _trackingContext.ElapsedMilliseconds = (int)_stopwatch.Elapsed.TotalMilliseconds;
        _trackingContext.Status              = status;
    }

    public bool IsRunning()
    {
        return _stopwatch is { IsRunning: true };
    }
}

public sealed class PerformanceTrackingContext : IPerformanceTrackingContext
{
    public PerformanceTrackingContext()
    {
        this.StartTime = DateTime.UtcNow;
    }

    public DateTime StartTime { get; set; }
    public Guid CorrelationId { get; set; }
    public string ActionId { get; set; }
    public ActionStatus Status { get; set; }
    public int ElapsedMilliseconds { get; set; }
    public object Metadata { get; set; }
}

public sealed class TrackingSample
{
    public string Name { get; }
    public DateTime SampleTaken { get; }

    public TimeSpan SampleInterval { get; }

    public int SampleIntervalMillisecond => (int)SampleInterval.TotalMilliseconds;
    public TimeSpan TimeFromStart { get; }
    public int TimeFromStartMillisecond => (int)TimeFromStart.TotalMilliseconds;

    public TrackingSample(string sampleName, TimeSpan sampleInterval, DateTime startTime)
    {
        // Both SampleTaken and TimeFromStart use the moment this sample is created.
        SampleTaken    = DateTime.UtcNow;
        Name           = sampleName;
        SampleInterval = sampleInterval;
        TimeFromStart  = SampleTaken - startTime;
    }
}
