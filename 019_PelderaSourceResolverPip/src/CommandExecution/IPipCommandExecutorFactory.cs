/*
 * Contract that picks the first installed Python version in priority order and returns its pip
 * executor.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Pip.CommandExecution
{
    internal interface IPipCommandExecutorFactory
    {
        Task<IPipCommandExecutor> Create(IEnumerable<PythonVersion> versionsByPriority);
    }
}
