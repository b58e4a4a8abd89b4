namespace ImageResolver.Domain;

/// <summary>
/// Marks the assembly holding the domain types, for assembly scanning.
/// </summary>
public sealed class AssemblyAnchor
{
}
