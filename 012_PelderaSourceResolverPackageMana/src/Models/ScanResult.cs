/*
 * Top-level scan output holding source and topology results, both created empty.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Models;

public sealed class ScanResult
{
    public SourceResolverResult  SourceResolverResult { get; set; } = new();

    public TopologyResult TopologyResult { get; set; } = new();
}
