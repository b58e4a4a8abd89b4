/*
 * Runs the package tool found at a given path, or checks whether it is there.
 */
using Peldera.SourceResolver.CommandExecution;

namespace Peldera.SourceResolver.Cpan.Services;

public interface ICpanCommandExecutor
{
    Task<bool> IsCpanInstalled(string cpanPath);
    Task<CommandResult> ExecuteCpanCommand(string workingDirectory, string cpanPath, string args);
}
