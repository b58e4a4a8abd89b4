/*
 * Bundles a command, the delegate that runs it, its failure test and a fallback into a
 * PreRequisite for GradlePreRequisiteChecker.
 */
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.Gradle.GradleWrapperFallbacks;

namespace Peldera.SourceResolver.Gradle.PreRequisiteChecker;

public sealed class GradlePreRequisiteCheckerFactory : IGradlePreRequisiteCheckerFactory
{
    public IPreRequisite Create(
        string command,
        Func<string, Task<CommandResult>> executeCommand,
        Func<CommandResult, bool> failCondition,
        IFallback fallback)
    {
        return new PreRequisite(command, executeCommand, failCondition, fallback);
    }
}
