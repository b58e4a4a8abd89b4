/*
 * Acts as a thin adapter for pip's text-tree output: rows come from PipTreeRow.Parse, and
 * resolution hands only the result's Dependencies to the generic TextTreeDependencyResolver, which
 * feeds the given resolution service.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;
using Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;

namespace Peldera.SourceResolver.Pip.Parsers;

public sealed class PipOutputParserProvider : IPipOutputParserProvider
{
    public IReadOnlyCollection<PipTreeRow> Parse(string rawOutput)
    {
        return PipTreeRow.Parse(rawOutput);
    }

    public void ResolveTreeDependencies(DependencyServiceResolutionResult<PipTreeRow> resolutionResult,
        IDependencyResolutionService resolutionService)
    {
        TextTreeDependencyResolver<PipTreeRow>.ResolveTreeDependencies(resolutionResult.Dependencies, resolutionService);
    }
}
