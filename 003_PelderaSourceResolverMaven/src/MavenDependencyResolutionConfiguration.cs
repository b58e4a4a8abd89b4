/*
 * Declares pom.xml as the file pattern that Maven resolution handles.
 */
namespace Peldera.SourceResolver.Maven;

internal sealed class MavenDependencyResolutionConfiguration : IResolutionConfiguration
{
    public ScanFilePattern SupportedFilePatterns => new("pom.xml");
}
