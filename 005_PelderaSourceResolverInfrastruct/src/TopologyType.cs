/*
 * Topology kinds used for resolution; CSHARP is the sole member.
 */
namespace Peldera.SourceResolver.Infrastructure
{
    public enum TopologyType
    {
        CSHARP
    }
}
