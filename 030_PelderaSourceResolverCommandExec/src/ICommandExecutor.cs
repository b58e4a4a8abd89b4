/*
 * Contract for running a CommandRequest: run it, run it while reading an output file, or only
 * report whether it succeeded.
 */
using System.Threading.Tasks;

namespace Peldera.SourceResolver.CommandExecution;

public interface ICommandExecutor
{
    Task<CommandResult> ExecuteCommandAndReadOutputFile(CommandRequest request);
    Task<bool> IsCommandSuccessfullyExecuted(CommandRequest request);
    Task<CommandResult> ExecuteCommand(CommandRequest request);
}
