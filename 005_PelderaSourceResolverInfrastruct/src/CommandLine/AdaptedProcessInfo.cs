/*
 * Carries a process name, its argument string and optional environment variables as one immutable
 * value, and deconstructs back into those three parts for tuple-style assignment.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver.Infrastructure.CommandLine;

public sealed class AdaptedProcessInfo
{
    public AdaptedProcessInfo(string processName, string args, IDictionary<string, string>? environmentVariables = null)
    {
        ProcessName = processName;
        Args = args;
        // Stored as given: null stays null and is not replaced by an empty dictionary.
        EnvironmentVariables = environmentVariables;
    }

    public string ProcessName { get; }

    public string Args { get; }

    public IDictionary<string, string>? EnvironmentVariables { get; }

    public void Deconstruct(out string processName, out string args, out IDictionary<string, string>? environmentVariables)
    {
        processName = ProcessName;
        args = Args;
        environmentVariables = EnvironmentVariables;
    }
}
