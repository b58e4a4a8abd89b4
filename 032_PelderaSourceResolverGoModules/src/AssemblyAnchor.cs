namespace Peldera.SourceResolver.GoModules;

/// <summary>Empty marker class used to anchor assembly-level operations (Autofac registration scanning).</summary>
internal sealed class AssemblyAnchor;
