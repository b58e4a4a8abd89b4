/*
 * Lifecycle states of a Module; StartTasks requires the Started state.
 */
namespace Peldera.Infra;

public enum ModuleState
{
    Creating,
    Starting,
    Started,
    Stopping,
    Stopped
}
