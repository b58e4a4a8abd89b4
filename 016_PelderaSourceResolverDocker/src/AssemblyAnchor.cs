namespace Peldera.SourceResolver.Docker;

/// <summary>
/// A class to reference this assembly
/// </summary>
internal sealed class AssemblyAnchor { }
