/*
 * Read-only switches for optional features such as Java 17, topology resolution, Maven templates,
 * CPAN and .NET 8.
 */
namespace Peldera.SourceResolver.Infrastructure.FeatureFlags
{
    public interface IFeatureFlags
    {
        bool SourceResolverJava17Enabled { get; }
        bool TopologyResolutionEnabled { get; }
        bool MavenTemplateEnabled { get; }
        bool CpanEnabled { get; }
        bool Dotnet8Enabled { get; }

    }
}
