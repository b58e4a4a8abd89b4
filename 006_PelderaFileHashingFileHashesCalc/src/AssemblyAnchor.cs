namespace Peldera.FileHashing.FileHashesCalculator
{
    /// <summary>
    /// Marker type whose assembly the registration in <see cref="ContainerBuilderExtensions"/> scans.
    /// </summary>
    internal sealed class AssemblyAnchor
    {
    }
}
