/*
 * One row of a text dependency tree: its depth, an ignore flag, and conversion to a dependency.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.TextTreeParser;

public interface ITextTreeRow
{
    bool ShouldBeIgnored { get; set; }
    int Hierarchy { get; set; }
    ResolvedDependencyV2 ToResolvedDependencyV2(bool isDirect);
}
