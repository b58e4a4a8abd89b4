/*
 * Empty marker class whose type locates this assembly for registration scanning.
 */
namespace Peldera.SourceResolver.Composer
{
    internal sealed class AssemblyAnchor
    {
    }
}
