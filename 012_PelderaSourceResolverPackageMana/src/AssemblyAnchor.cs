namespace Peldera.SourceResolver.PackageManagersDomain
{
    /// <summary>
    /// Dummy class used to help with autofac registrations (reflecting the assembly)
    /// </summary>
    public sealed class AssemblyAnchor;
}
