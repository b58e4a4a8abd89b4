/*
 * Builds a ResolvedDependencyV2 for one Maven artifact. Its name is "groupId:artifactId", and
 * group and artifact are also stored separately. The two booleans after the module type are always
 * passed as false.
 */
using System;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Models.DependenciesScan;

namespace Peldera.SourceResolver.Maven
{
    internal static class ResolvedDependencyCreatorV2
    {
        public static ResolvedDependencyV2 CreateMaven(
            Guid nodeId,
            string groupId,
            string artifactId,
            string version,
            bool isDirect,
            bool isDevelopment,
            bool potentialPrivate,
            ResolvingModuleType resolvingModuleType)
        {
            return new ResolvedDependencyV2(
                nodeId,
                $"{groupId}:{artifactId}",
                version,
                isDirect,
                isDevelopment,
                resolvingModuleType,
                false,
                false,
                new()
                {
                    ArtifactId = artifactId,
                    GroupId = groupId
                },
                potentialPrivate: potentialPrivate);
        }
    }
}
