/*
 * Empty marker type whose assembly the registrar module scans for types.
 */
namespace Peldera.SourceResolver.CocoaPods;

internal sealed class AssemblyAnchor;
