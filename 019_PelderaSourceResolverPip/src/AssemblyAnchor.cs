/*
 * Empty marker class whose assembly is scanned for types to register.
 */
#nullable enable

namespace Peldera.SourceResolver.Pip;

internal sealed class AssemblyAnchor;
