/*
 * Contract for building Go module graph text for one manifest, either through the normal tool run
 * or through the manifest-rewriting fallback.
 */
using JetBrains.Annotations;

namespace Peldera.SourceResolver.GoModules.GraphGenerator;

[PublicAPI]
public interface IGraphGeneratorService
{
    Task<GraphGenerationResult> GenerateDependenciesGraph(string baseDirectory, string relativeFilePath, GoModulesResolveOptions resolveOptions);

    Task<GraphGenerationResult> GenerateDependenciesGraphFallback(string baseDirectory, string relativeFilePath);
}
