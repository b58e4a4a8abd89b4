/*
 * Builds a NuGet ResolvedDependencyV2 from the caller's node ID, name, version, direct flag, child
 * IDs and target frameworks; the development flag is always false and additional data is null.
 */
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;
using System;
using System.Collections.Generic;


namespace Peldera.SourceResolver.Nuget;

public static class ResolvedDependencyCreator
{
    public static ResolvedDependencyV2 CreateNuget(Guid nodeId,
        string name,
        string version,
        bool isDirect,
        IEnumerable<ChildDependencyId> children,
        IEnumerable<string> targetFrameworks)
    {
        return new ResolvedDependencyV2(id: nodeId, name, version, isDirect, isDevelopment: false,
            resolvingModuleType: ResolvingModuleType.Nuget, additionalData: null, children: children, targetFrameworks: targetFrameworks);
    }
}
