/*
 * Read-only record of one tracked action's timing, status and correlation, with free-form
 * metadata.
 */
namespace Peldera.Infra;

public interface IPerformanceTrackingContext
{
    DateTime StartTime { get; }
    Guid CorrelationId { get; }
    string ActionId { get; }
    ActionStatus Status { get; }
    int ElapsedMilliseconds { get; }
    object Metadata { get; }
}
