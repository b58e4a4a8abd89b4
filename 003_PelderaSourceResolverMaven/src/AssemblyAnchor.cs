/*
 * Empty marker type whose assembly the registrar module scans for types to register.
 */
namespace Peldera.SourceResolver.Maven;

internal sealed class AssemblyAnchor
{
}
