/*
 * Supplies Constants.ManifestFilePattern, the same pattern the analyzer uses to pick manifests
 * that get NugetResolveOptions.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;


namespace Peldera.SourceResolver.Nuget;

public class NugetResolutionConfiguration : IResolutionConfiguration
{
    public ScanFilePattern SupportedFilePatterns => Constants.ManifestFilePattern;
}
