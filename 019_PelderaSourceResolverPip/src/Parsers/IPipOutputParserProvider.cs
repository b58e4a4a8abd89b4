/*
 * Contract that turns raw pip tree output into PipTreeRow entries, then feeds a resolution result
 * of those rows into an IDependencyResolutionService.
 */
using System.Collections.Generic;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Pip.Parsers
{
    internal interface IPipOutputParserProvider
    {
        IReadOnlyCollection<PipTreeRow> Parse(string rawOutput);

        void ResolveTreeDependencies(
            DependencyServiceResolutionResult<PipTreeRow> resolutionResult,
            IDependencyResolutionService resolutionService);
    }
}
