/*
 * Empty marker type; its assembly is the one the registrar module scans.
 */
namespace Peldera.SourceResolver.Sbt;

internal sealed class AssemblyAnchor { }
