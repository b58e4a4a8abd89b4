/*
 * Empty marker type. The registrar module uses typeof on it to reach this assembly.
 */
namespace Peldera.SourceResolver.Unity;

internal sealed class AssemblyAnchor;
