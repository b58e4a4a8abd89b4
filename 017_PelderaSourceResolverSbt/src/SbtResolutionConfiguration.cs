/*
 * Selects sbt manifests by the single pattern build.sbt; each property read builds a new pattern.
 */
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Sbt;

public class SbtResolutionConfiguration : IResolutionConfiguration
{
    public ScanFilePattern SupportedFilePatterns => new("build.sbt");
}
