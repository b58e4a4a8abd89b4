/*
 * Bundle of a command, the delegate that runs it asynchronously, a predicate that judges a result
 * as failed, and a fallback.
 */
using System;
using System.Threading.Tasks;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Gradle.GradleWrapperFallbacks;

namespace Peldera.SourceResolver.Gradle.PreRequisiteChecker;

public interface IPreRequisite
{
    string Command { get; }
    Func<string, Task<CommandResult>> ExecuteCommand { get; }
    Func<CommandResult, bool> FailCondition { get; }
    IFallback Fallback { get; }
}
