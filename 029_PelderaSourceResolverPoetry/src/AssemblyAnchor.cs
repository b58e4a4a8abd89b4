namespace Peldera.SourceResolver.Poetry;

/// <summary>
/// This type is only used as marker to make easy to find the main assembly
/// </summary>
internal sealed class AssemblyAnchor;
