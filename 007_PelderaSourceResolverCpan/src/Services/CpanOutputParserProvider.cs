/*
 * Delegates parsing of carton tree output to CpanTreeRow.Parse and tree building to the shared
 * text-tree resolver, which writes the parsed dependencies into the resolution service.
 */
namespace Peldera.SourceResolver.Cpan.Services;

using Model;
using PackageManagersDomain.Models;
using PackageManagersDomain.NewTreeBuilder;
using PackageManagersDomain.TextTreeParser;

public class CpanOutputParserProvider : ICpanOutputParserProvider
{
    public IReadOnlyCollection<CpanTreeRow> Parse(string rawOutput)
    {
        return CpanTreeRow.Parse(rawOutput);
    }
    public void ResolveTreeDependencies(DependencyServiceResolutionResult<CpanTreeRow> resolutionResult, IDependencyResolutionService resolutionService)
    {
        TextTreeDependencyResolver<CpanTreeRow>.ResolveTreeDependencies(resolutionResult.Dependencies, resolutionService);
    }
}
