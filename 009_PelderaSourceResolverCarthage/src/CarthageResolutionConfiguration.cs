/*
 * Declares "Cartfile" as the file pattern the scanner matches; each read builds a new pattern
 * object.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Carthage
{
    public class CarthageResolutionConfiguration : IResolutionConfiguration
    {
        public ScanFilePattern SupportedFilePatterns =>
            new("Cartfile");
    }
}
