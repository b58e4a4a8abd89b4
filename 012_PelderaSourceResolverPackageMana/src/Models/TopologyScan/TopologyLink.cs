/*
 * Directed link between two GUIDs, init-only; the parameterless constructor lets object
 * initializers set From and To.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.TopologyScan;

[ExcludeFromCodeCoverage]
public sealed class TopologyLink
{
    public Guid From { get; init; } 
    public Guid To { get; init; } 

    public TopologyLink()
    {
    }

    public TopologyLink(Guid from, Guid to)
    {
        From = from;
        To = to;
    }
}
