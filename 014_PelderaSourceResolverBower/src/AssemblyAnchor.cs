using System.Diagnostics.CodeAnalysis;

namespace Peldera.SourceResolver.Bower;

/// <summary>
/// Exists only so its assembly can be referenced by type, as the registrar module does when
/// scanning for implementations.
/// </summary>
[SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
internal sealed class AssemblyAnchor
{
    /* Intentionally left blank, workaround to hook AssemblyName */
}
