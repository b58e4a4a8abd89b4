/*
 * The task half of Module: StartTasks runs every registered task factory once and keeps the
 * resulting tasks, which StopAsync then waits for.
 */
namespace Peldera.Infra;

public abstract partial class Module
{
    public void StartTasks()
    {
        Ensure.That($"{nameof(_state)}={_state}", _state == ModuleState.Started);

        foreach (var taskCreator in _taskCreators)
        {
            _tasks.TryAdd(taskCreator(), default);
        }
    }
}
