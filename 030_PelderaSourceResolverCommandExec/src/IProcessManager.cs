/*
 * Contract for starting an operating-system process with a working directory, arguments and
 * environment variables. The result is nullable.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Peldera.SourceResolver.CommandExecution;

public interface IProcessManager
{
    Process? ExecuteProcess(
        string workingDirectory,
        string processName,
        string args,
        IDictionary<string, string> environmentVariables
    );
}
