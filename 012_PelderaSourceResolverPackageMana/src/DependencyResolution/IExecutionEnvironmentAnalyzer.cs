/*
 * Contract that inspects a set of file paths, relative to a base directory, and asynchronously
 * returns execution environments for them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

public interface IExecutionEnvironmentAnalyzer
{
    Task<IEnumerable<ExecutionEnvironment>> GetExecutionEnvironment(IEnumerable<string> relativeFilePaths, string baseDirectory);
}
