/*
 * Holds on/off switches for one scan; each defaults to false, which is what the provider hands out
 * before any flags are set.
 */
namespace Peldera.SourceResolver.Infrastructure.FeatureFlags;

public sealed class FeatureFlags : IFeatureFlags
{
    public bool SourceResolverJava17Enabled { get; init; }
    public bool TopologyResolutionEnabled { get; init; }
    public bool MavenTemplateEnabled { get; set; }
    public bool CpanEnabled { get; init; }
    public bool Dotnet8Enabled { get; init; }
}
