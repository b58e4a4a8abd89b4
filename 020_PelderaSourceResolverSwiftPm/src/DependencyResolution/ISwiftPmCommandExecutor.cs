/*
 * Runs the SwiftPM dependency-resolution command for a manifest given by project-relative path.
 */
using Peldera.SourceResolver.CommandExecution;

namespace Peldera.SourceResolver.SwiftPm.DependencyResolution;

public interface ISwiftPmCommandExecutor
{
    Task<CommandResult> ExecuteDependencyResolutionCommand(string manifestFileRelativePath);
}
