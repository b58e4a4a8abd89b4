namespace ImageResolver.BusinessLogic;

/// <summary>
/// Marks the assembly holding the business logic, for assembly scanning.
/// </summary>
public sealed class AssemblyAnchor
{
}
