/*
 * Contract for parsing pip graph output into an IDependencyResolutionService, given the direct
 * dependency names.
 */
using System.Collections.Generic;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Pip.Parsers
{
    public interface IPipOutputGraphParser
    {
        void Parse(
            IDependencyResolutionService dependencyResolutionService,
            ISet<string> directDependencies,
            string outputGraph);
    }
}
