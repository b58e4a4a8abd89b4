/*
 * Options preset with the CPAN type and this resolver's name, which the resolver checks.
 */
namespace Peldera.SourceResolver.Cpan.Model;

using Infrastructure;
using PackageManagersDomain.Models;

public sealed class CpanResolveOptions : ResolveOptions
{
    public CpanResolveOptions()
        : base(DependencyType.CPAN,
            nameof(CpanDependencyResolver))
    {
    }
}
