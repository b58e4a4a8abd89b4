/*
 * Starts a process without a shell or window, with standard output and standard error redirected
 * and decoded as UTF-8. The caller's dictionary becomes the child's entire environment. The
 * started Process is returned, or null when Process.Start starts none. The caller must read the
 * redirected streams.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Peldera.SourceResolver.CommandExecution;

public sealed class ProcessManager : IProcessManager
{
    public Process? ExecuteProcess(
        string workingDirectory,
        string processName,
        string args,
        IDictionary<string, string> environmentVariables
    )
    {
        var startInfo = new ProcessStartInfo
        {
            WorkingDirectory = workingDirectory,
            FileName = processName,
            Arguments = args,
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            CreateNoWindow = true,
            UseShellExecute = false,
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8,
        };

        AddUserEnvironmentVariables(startInfo, environmentVariables);

        var process = Process.Start(startInfo);
        return process;
    }

    private static void AddUserEnvironmentVariables(
        ProcessStartInfo startInfo,
        IDictionary<string, string> environmentVariables
    )
    {
        // Clearing drops the variables copied from the current process, so the child sees only the
        // supplied ones. For example, PATH is absent unless the caller passes it.
        startInfo.EnvironmentVariables.Clear();

        // A null dictionary is treated as empty, which leaves the child with no environment
        // variables at all.
        foreach (var (environmentVariableName, environmentVariableValue) in environmentVariables
            ?? Enumerable.Empty<KeyValuePair<string, string>>())
        {
            startInfo.EnvironmentVariables[environmentVariableName] = environmentVariableValue;
        }
    }
}
