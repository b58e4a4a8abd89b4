/*
 * Holds shared NuGet file names and the scan patterns for csproj or vbproj manifests and legacy
 * packages.config files.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Nuget;

public static class Constants
{
    public const string ConfigurationFileName = "nuget.config";
    public const string LegacyManifestFileName = "packages.config";

    public const string GlobalFileName = "global.json";
    
    /// <summary>
    /// Expression-bodied, so every access builds a new pattern object.
    /// </summary>
    public static ScanFilePattern ManifestFilePattern => new(new[] { "*.csproj", "*.vbproj" });
    public static ScanFilePattern LegacyManifestFilePattern => new(LegacyManifestFileName);
}
