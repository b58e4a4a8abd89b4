/*
 * Values of IPerformanceTrackingContext.Status: started, succeeded or failed.
 */
namespace Peldera.Infra;

public enum ActionStatus
{
    Started,
    Succeeded,
    Failed
}
