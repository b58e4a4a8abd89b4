/*
 * Names the three npm files the scan collects, building a new pattern object on every read.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Npm;

public sealed class NpmResolutionConfiguration : IResolutionConfiguration
{
    public ScanFilePattern SupportedFilePatterns =>
        new("package.json", "package-lock.json", "npm-shrinkwrap.json");
}
