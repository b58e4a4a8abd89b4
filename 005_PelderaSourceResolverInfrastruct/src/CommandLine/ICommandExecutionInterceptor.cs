/*
 * Lets an implementer rewrite a process name, its arguments and its environment variables before
 * execution.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver.Infrastructure.CommandLine
{
    public interface ICommandExecutionInterceptor
    {
        AdaptedProcessInfo AdaptExecutionParams(string processName, string processArgs, IDictionary<string, string> environmentVariables);
    }
}
