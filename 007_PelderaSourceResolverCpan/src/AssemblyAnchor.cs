/*
 * Declares an empty internal marker type in the Cpan resolver namespace.
 */
namespace Peldera.SourceResolver.Cpan;

internal sealed class AssemblyAnchor;
