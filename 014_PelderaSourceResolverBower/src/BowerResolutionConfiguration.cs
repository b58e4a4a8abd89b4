/*
 * Declares bower.json as the file pattern this resolver handles, creating a new pattern on each
 * read.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Bower;

public class BowerResolutionConfiguration : IResolutionConfiguration
{
    public ScanFilePattern SupportedFilePatterns => new ScanFilePattern("bower.json");
}
