/*
 * Supplies npm 6 command lines by prefixing fixed argument strings with the given npm executable
 * path, and reports the Npm6 environment.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.Npm.Services;

public sealed class Npm6CommandProvider : INpmCommandProvider
{
    /// <summary>
    /// The {0} placeholder is left in the returned command, so the caller must fill it, for example
    /// with string.Format.
    /// </summary>
    private const string CommandCreatePackageLockFileFormat = "install --package-lock-only --ignore-scripts {0}";
    private const string CommandInstallDependenciesCommandFormat = "install --ignore-scripts {0}";
    private const string CommandCreateDevDependencyTreeJson = "ls --dev --all --json --package-lock";
    private const string CommandCreateProdDependencyTreeJson = "ls --prod --all --json --package-lock";

    /// <inheritdoc cref="INpmCommandProvider.BuildPackageLockFileFormatCommand"/>
    public string BuildPackageLockFileFormatCommand(string npmPath)
    {
        return $"{npmPath} {CommandCreatePackageLockFileFormat}";
    }

    /// <inheritdoc cref="INpmCommandProvider.BuildInstallDependenciesCommandFormatCommand"/>
    public string BuildInstallDependenciesCommandFormatCommand(string npmPath)
    {
        return $"{npmPath} {CommandInstallDependenciesCommandFormat}";
    }

    /// <inheritdoc cref="INpmCommandProvider.BuildDependencyTreeJsonCommand"/>
    public string BuildDependencyTreeJsonCommand(string npmPath, bool hasWorkspaces, bool isWorkspace, bool isPackageLockNotAllowed, bool dev = false)
    {
        return dev ? $"{npmPath} {CommandCreateDevDependencyTreeJson}" : $"{npmPath} {CommandCreateProdDependencyTreeJson}";
    }

    /// <inheritdoc cref="INpmCommandProvider.BuildAuditSignaturesCommand"/>
    public string BuildAuditSignaturesCommand(string npmPath)
    {
        // Audit signatures are not offered for npm 6, and any call throws NotSupportedException.
        throw new System.NotSupportedException();
    }

    /// <inheritdoc cref="INpmCommandProvider.ExecutionEnvironment"/>
    public ExecutionEnvironment ExecutionEnvironment => ExecutionEnvironment.Npm6;
}
