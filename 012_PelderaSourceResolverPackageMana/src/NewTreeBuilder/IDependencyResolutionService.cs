/*
 * Contract for building one dependency resolution result step by step. The caller records the
 * manifest file, module type, status and message, and adds dependencies, parent-child links and
 * potential private packages. It can mark direct dependencies with a predicate and check whether
 * any dependencies exist. The End methods produce the result, either in the new tree shape or in
 * the old one, and can take explicit lists of direct and dev dependency ids.
 * ResetDependencyResolution clears the recorded state.
 */
using System;
using System.Collections.Generic;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

public interface IDependencyResolutionService
{
    void ResetDependencyResolution();
        
    Guid AddDependency(ResolvedDependencyV2 dependency);
    void AddPotentialPrivatePackage(IEnumerable<Package> potentialPrivateProd = null, IEnumerable<Package> potentialPrivateDev = null);
    void AddChildDependency(ResolvedDependencyV2 parentDependency, ResolvedDependencyV2 childDependency);
    bool ContainEquivalentOfDependency(ResolvedDependencyV2 dependency);

    DependencyResolverStatus GetDependencyResolverStatus();

    void SetPackageManagerFile(string packageManagerFile);
    void SetResolvingModuleType(ResolvingModuleType resolvingModuleType);
    void SetDependencyResolverStatus(DependencyResolverStatus dependencyResolverStatus);

    void SetMessage(string message);
        
    void MarkDependenciesAsDirect(Func<ResolvedDependency, bool> isDirectDependency);
    bool HasDependencies();
    DependencyResolutionResult EndDependencyResolution(IEnumerable<ResolvedDependencyId> dependencies = null,
        IEnumerable<ResolvedDependencyId> devDependencies = null);
        
    DependencyResolutionResult EndDependencyResolutionOldTree(IEnumerable<ResolvedDependencyId> dependencies = null,
        IEnumerable<ResolvedDependencyId> devDependencies = null);

}
