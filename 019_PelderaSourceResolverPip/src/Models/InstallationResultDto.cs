/*
 * Carries a strategy's install outcome: whether only some requirements installed, and the packages
 * that failed, which are treated as potentially private. The parameterless form means a full
 * install.
 */
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.Pip.Models;

public sealed class InstallationResultDto
{
    public bool IsPartialResult { get; init; }
    public IEnumerable<Package> PotentialPrivate { get; }
    public InstallationResultDto(bool isPartialResult, IEnumerable<Package> potentialPrivate)
    {
        IsPartialResult = isPartialResult;
        PotentialPrivate = potentialPrivate;
    }

    public InstallationResultDto()
    {
        PotentialPrivate = new List<Package>();
    }
}
