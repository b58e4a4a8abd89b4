/*
 * Contract for feeding Go module graph text into a dependency resolution service as records and
 * child links.
 */
using JetBrains.Annotations;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.GoModules.GraphParser;

[PublicAPI]
public interface IGraphParserService
{
    void ParseGraph(IDependencyResolutionService dependencyResolutionService, string graph);
}
