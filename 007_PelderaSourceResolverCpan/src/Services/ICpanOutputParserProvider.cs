/*
 * Separates two steps: parsing raw tool output into CpanTreeRow items, and feeding a parsed result
 * into a dependency resolution service.
 */
using Peldera.SourceResolver.Cpan.Model;
using Peldera.SourceResolver.PackageManagersDomain.Models;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Cpan.Services;

public interface ICpanOutputParserProvider
{
    IReadOnlyCollection<CpanTreeRow> Parse(string rawOutput);
    void ResolveTreeDependencies(DependencyServiceResolutionResult<CpanTreeRow> resolutionResult, IDependencyResolutionService resolutionService);
}
