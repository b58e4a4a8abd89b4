/*
 * Get-only holder pairing a command with the delegate that runs it, the predicate that marks its
 * CommandResult as failed, and the fallback GradlePreRequisiteChecker applies on failure.
 */
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Gradle.GradleWrapperFallbacks;

namespace Peldera.SourceResolver.Gradle.PreRequisiteChecker;

public sealed class PreRequisite : IPreRequisite
{
    public string Command { get; }
    public Func<string, Task<CommandResult>> ExecuteCommand { get; }
    public Func<CommandResult, bool> FailCondition { get; }
    public IFallback Fallback { get; }

    public PreRequisite(string command, Func<string, Task<CommandResult>> executeCommand, Func<CommandResult, bool> failCondition, IFallback fallback)
    {
        Command = command;
        ExecuteCommand = executeCommand;
        FailCondition = failCondition;
        Fallback = fallback;
    }
}
