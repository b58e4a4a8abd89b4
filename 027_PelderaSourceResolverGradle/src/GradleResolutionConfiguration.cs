/*
 * Tells the scanner to treat only build.gradle and build.gradle.kts files as Gradle inputs, the
 * same names the environment analyzer filters on.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Gradle;

public sealed class GradleResolutionConfiguration : IResolutionConfiguration
{
    public ScanFilePattern SupportedFilePatterns
    {
        get
        {
            return new ScanFilePattern(new[] { "build.gradle", "build.gradle.kts" });
        }
    }
}
