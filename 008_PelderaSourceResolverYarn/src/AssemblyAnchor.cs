/*
 * Empty marker type whose assembly YarnRegistrarModule scans to register this project's types.
 */
namespace Peldera.SourceResolver.Yarn;

internal sealed class AssemblyAnchor
{
}
