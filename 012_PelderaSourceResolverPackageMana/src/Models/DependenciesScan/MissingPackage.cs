/*
 * A Package that also records whether it is a development dependency, with the same name check as
 * its base.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

public sealed class MissingPackage : Package
{
    public bool IsDev { get; }

    public MissingPackage(string name, string version, bool isDev) : base(name, version)
    {
        IsDev = isDev;
    }
}
