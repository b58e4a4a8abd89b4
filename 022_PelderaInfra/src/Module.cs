/*
 * Gives a component a start/stop lifecycle whose state moves Creating, Starting, Started,
 * Stopping, Stopped, with each public method checking the state it requires. Background work is
 * registered as task factories while Creating, and StopAsync waits for the tasks held in _tasks
 * before calling OnStopAsync.
 */
using System.Collections.Concurrent;

namespace Peldera.Infra;

public abstract partial class Module
{
    private readonly List<Func<Task>> _taskCreators;
    /// <summary>
    /// Used as a concurrent set of tasks; the VoidResult values carry nothing.
    /// </summary>
    private readonly ConcurrentDictionary<Task, VoidResult> _tasks;

    private ModuleState _state;

    protected CancellationTokenSource CancellationTokenSource { get; }
    protected CancellationToken CancellationToken => CancellationTokenSource.Token;

    protected Module()
    {
        _taskCreators = new List<Func<Task>>();
        _tasks = new ConcurrentDictionary<Task, VoidResult>();
        CancellationTokenSource = new CancellationTokenSource();
        SetState(ModuleState.Creating);
    } 
    
    public void RegisterCancellationToken(CancellationToken cancellationToken)
    {
        Ensure.That($"{nameof(_state)}={_state}", _state == ModuleState.Creating);
        
        // Cancelling the given token cancels this module's own source, which ends its periodic
        // tasks.
        cancellationToken.Register(CancellationTokenSource.Cancel);
    }

    public async Task StartAsync()
    {
        Ensure.That($"{nameof(_state)}={_state}", _state == ModuleState.Creating);
        
        SetState(ModuleState.Starting);
        // If OnStartAsync throws, the state stays Starting, so neither StartAsync nor StopAsync
        // can run again.
        await OnStartAsync();
        SetState(ModuleState.Started);
    }

    public async Task StopAsync()
    {
        Ensure.That($"{nameof(_state)}={_state}", _state == ModuleState.Started);
        
        SetState(ModuleState.Stopping);
        // StopAsync does not cancel the token itself, so periodic tasks must be stopped through
        // the token for this await to finish.
        await _tasks.Keys.WhenAllAsync();
        
        await OnStopAsync();
        SetState(ModuleState.Stopped);
    }

    protected virtual Task OnStartAsync() => Task.CompletedTask;

    protected virtual Task OnStopAsync() => Task.CompletedTask;

    protected void RegisterTask(Func<Task> actionAsync)
    {
        Ensure.NotNull(nameof(actionAsync), actionAsync);
        Ensure.That($"{nameof(_state)}={_state}", _state == ModuleState.Creating);

        _taskCreators.Add(() => TaskExtensions.Run(actionAsync));
    }

    protected void RegisterPeriodicTask(Func<Task> actionTask, TimeSpan interval)
    {
        Ensure.NotNull(nameof(actionTask), actionTask);      
        Ensure.That($"{nameof(_state)}={_state}", _state == ModuleState.Creating);

        _taskCreators.Add(() => TaskExtensions.RunPeriodic(actionTask, interval, CancellationToken));
    }

    private void SetState(ModuleState state)
    {
        _state = state;
    }
}
