/*
 * Declares builders for npm command strings tied to one npm major version, along with the
 * execution environment those commands are run in.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.Npm.Services
{
    public interface INpmCommandProvider
    {
        string BuildPackageLockFileFormatCommand(string npmPath);
        string BuildInstallDependenciesCommandFormatCommand(string npmPath);
        string BuildDependencyTreeJsonCommand(string npmPath, bool hasWorkspaces, bool isWorkspace, bool isPackageLockNotAllowed, bool dev = false);
        string BuildAuditSignaturesCommand(string npmPath);
        ExecutionEnvironment ExecutionEnvironment { get; }
    }
}
