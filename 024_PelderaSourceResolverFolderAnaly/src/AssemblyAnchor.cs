namespace Peldera.SourceResolver.FolderAnalysis;

/// <summary>
/// Internal marker type used solely to resolve this assembly via
/// <c>typeof(AssemblyAnchor).Assembly</c> in the module DI registrar.
/// Declared <see langword="internal"/> so it does not pollute the public API.
/// </summary>
internal sealed class AssemblyAnchor;
