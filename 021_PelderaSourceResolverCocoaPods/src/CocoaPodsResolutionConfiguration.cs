/*
 * Declares Podfile and Podfile.lock as the file patterns scanned for this module, building a new
 * pattern on each read.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.CocoaPods;

public sealed class CocoaPodsResolutionConfiguration : IResolutionConfiguration
{
    public ScanFilePattern SupportedFilePatterns => new(Constants.ManifestFileName, Constants.LockFileName);
}
