/*
 * Declares the file names this resolver handles, package.json and yarn.lock; a new pattern object
 * is built on every read.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Yarn;

public class YarnResolutionConfiguration : IResolutionConfiguration
{
    public ScanFilePattern SupportedFilePatterns =>
        new(new[] { "package.json", "yarn.lock" });
}
