/*
 * Factory contract that builds a prerequisite from a command, an async executor delegate, a
 * failure test on the command result and a fallback.
 */
using System;
using System.Threading.Tasks;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Gradle.GradleWrapperFallbacks;

namespace Peldera.SourceResolver.Gradle.PreRequisiteChecker;

public interface IGradlePreRequisiteCheckerFactory
{
    IPreRequisite Create(string command, Func<string, Task<CommandResult>> executeCommand,
        Func<CommandResult, bool> failCondition, IFallback fallback);
}
