/*
 * Empty marker type whose assembly is scanned for container registrations.
 */
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.SwiftPm;

internal sealed class AssemblyAnchor { }
