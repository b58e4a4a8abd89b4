/*
 * Graph text together with the exit status, error text and fallback flag of the run that produced
 * it.
 */
namespace Peldera.SourceResolver.GoModules.GraphGenerator;

public sealed class GraphGenerationResult
{
    public int ExitCode { get; init; }
    public string Output { get; init; } = default!;
    public bool IsFallback { get; init; }
    public string? ErrorMessage { get; init; }
}
