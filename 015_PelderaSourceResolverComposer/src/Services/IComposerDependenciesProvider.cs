/*
 * Resolves one Composer dependency against the collected command results and stores the resolved
 * entries in the dictionary passed in, keyed by ResolvedDependencyId.
 */
using System.Collections.Generic;
using Peldera.SourceResolver.Composer.Models;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

namespace Peldera.SourceResolver.Composer.Services;

public interface IComposerDependenciesProvider
{
    void ResolveDependency(
        ComposerDependency dependency,
        ComposerCommandResults composerCommandResults,
        IDependencyResolutionService dependencyResolutionService,
        IDictionary<ResolvedDependencyId, ResolvedDependencyV2> extractedDependencies);
}
