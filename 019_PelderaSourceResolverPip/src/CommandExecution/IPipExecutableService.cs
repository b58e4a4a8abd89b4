/*
 * Describes one Python executable: its environment, command, version, an installation check
 * command and the default pipdeptree and graphviz versions to pin.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Pip.CommandExecution
{
    internal interface IPipExecutableService
    {
        ExecutionEnvironment ExecutionEnvironment { get; }
        string GetExecutable();
        PythonVersion PythonVersion { get; }
        string GetInstallationVerificationCommand();
        string GetPipDepTreeDefaultVersion();
        string GetGraphvizDefaultVersion();
    }
}
