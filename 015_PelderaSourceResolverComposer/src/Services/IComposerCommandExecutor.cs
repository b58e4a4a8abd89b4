/*
 * Checks that a Composer executable is available and runs it with given arguments in a working
 * directory.
 */
using System.Threading.Tasks;
using Peldera.SourceResolver.CommandExecution;

namespace Peldera.SourceResolver.Composer.Services;

public interface IComposerCommandExecutor
{
    Task<bool> IsComposerInstalled(string composerPath);
    Task<CommandResult> ExecuteComposerCommand(string workingDirectory, string composerPath, string args);
}
