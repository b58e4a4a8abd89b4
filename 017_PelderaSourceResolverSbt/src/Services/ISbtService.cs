/*
 * Resolves the dependencies of the sbt project that holds a given file, yielding a tree result per
 * dependency graph.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.Sbt.Models;

namespace Peldera.SourceResolver.Sbt.Services
{
    public interface ISbtService
    {
        Task<IEnumerable<DependencyServiceResolutionResult<SbtTextTreeRow>>> ResolveDependencies(
            string fullFilePath);
    }
}
