/*
 * Builds npm 7-and-later command lines by putting the npm path in front of fixed argument formats.
 * The install and package-lock formats keep a {0} placeholder, which the caller fills with a
 * config flag through string.Format.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.Npm.Services
{
    public sealed class Npm7CommandProvider : INpmCommandProvider
    {
        private const string CommandCreatePackageLockFileFormat = "install --package-lock-only --legacy-peer-deps --ignore-scripts {0}";
        private const string CommandInstallDependenciesCommandFormat = "install --legacy-peer-deps --ignore-scripts {0}";
        private const string CreateDependencyTreeJsonFormat = "ls {0} --legacy-peer-deps --json --all {1} {2}";
        private const string CommandAuditSignatures = "audit signatures";

        public string BuildPackageLockFileFormatCommand(string npmPath)
            => $"{npmPath} {CommandCreatePackageLockFileFormat}";

        public string BuildInstallDependenciesCommandFormatCommand(string npmPath)
            => $"{npmPath} {CommandInstallDependenciesCommandFormat}";

        public string BuildDependencyTreeJsonCommand(string npmPath, bool hasWorkspaces, bool isWorkspace,
            bool isPackageLockNotAllowed, bool dev = false)
        {
            // Example: with isPackageLockNotAllowed false, hasWorkspaces true, isWorkspace false
            // and dev false, the result is npm ls --package-lock-only --legacy-peer-deps --json
            // --all --omit dev --workspaces=false.
            var createPackageLockFlag = isPackageLockNotAllowed ? string.Empty : "--package-lock-only";
            // Workspaces are switched off only when the root has workspaces and this folder is not
            // one of them. & on two bools gives the same result as &&.
            var excludeWorkSpaceFlag = hasWorkspaces & !isWorkspace ? "--workspaces=false" : string.Empty;
            var developmentFlag = dev ? "--include dev" : "--omit dev";

            // A flag that comes out empty leaves an extra space in the command.
            var command = string.Format(CreateDependencyTreeJsonFormat, createPackageLockFlag, developmentFlag, excludeWorkSpaceFlag);

            return $"{npmPath} {command}";
        }

        public string BuildAuditSignaturesCommand(string npmPath)
            => $"{npmPath} {CommandAuditSignatures}";

        public ExecutionEnvironment ExecutionEnvironment => ExecutionEnvironment.Npm7;
    }
}
