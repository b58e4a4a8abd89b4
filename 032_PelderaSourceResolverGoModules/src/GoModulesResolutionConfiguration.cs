/*
 * Declares go.mod and go.sum as the file patterns handled by Go module resolution, building a new
 * pattern object on each read.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.GoModules;

public class GoModulesResolutionConfiguration : IResolutionConfiguration
{
    public ScanFilePattern SupportedFilePatterns => new(new[] {"go.mod", "go.sum"});
}
