namespace Peldera.Infra;

/// <summary>
/// A value that carries nothing, for generic slots that need a type.
/// </summary>
public readonly struct VoidResult
{
}
