/*
 * Resolve options tagged with the Bower dependency type and the resolver's class name. They also
 * carry an optional .bowerrc path, which becomes an empty string when none is given.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Bower;

public sealed class BowerResolveOptions : ResolveOptions
{
    public BowerResolveOptions(string? configFilePath = null) : base(DependencyType.BOWER,
        nameof(BowerDependencyResolver))
    {
        ConfigFilePath = configFilePath ?? "";
    }

    public string ConfigFilePath { get; }
}
