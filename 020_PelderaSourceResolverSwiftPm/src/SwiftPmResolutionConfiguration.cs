/*
 * Declares the file names the scan should hand to the SwiftPM resolver.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.SwiftPm;

public class SwiftPmResolutionConfiguration : IResolutionConfiguration
{
    /// <summary>
    /// A new pattern object is built on each read.
    /// </summary>
    public ScanFilePattern SupportedFilePatterns => new(new []{"Package.swift", "Package.resolved"});
}
