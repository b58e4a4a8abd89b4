/*
 * Declares Gemfile and Gemfile.lock as the file names this package manager supports. The property
 * builds a new pattern object on each read.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.RubyGems;

public class RubyGemsResolutionConfiguration : IResolutionConfiguration
{
    public ScanFilePattern SupportedFilePatterns => new(new[] { "Gemfile", "Gemfile.lock" });
}
