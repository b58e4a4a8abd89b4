/*
 * Empty marker type whose assembly the registrar module scans to find types.
 */
namespace Peldera.SourceResolver.Carthage
{
    internal sealed class AssemblyAnchor
    {
    }
}
