/*
 * Flat per-manifest summary whose module type and status are plain strings rather than enums.
 */
namespace Peldera.SourceResolver.PackageManagersDomain.Models.ScanResults;

public sealed class ManifestDto
{
    public ManifestDto(string manifestPath, string resolvingModuleType, string dependencyResolverStatus,
        string message, int dependenciesCount)
    {
        ManifestPath = manifestPath;
        ResolvingModuleType = resolvingModuleType;
        DependencyResolverStatus = dependencyResolverStatus;
        Message = message;
        DependenciesCount = dependenciesCount;
    }

    public string ManifestPath { get; set; }

    public string ResolvingModuleType { get; set; }

    public string DependencyResolverStatus { get; set; }

    public string Message { get; set; }

    /// <summary>
    /// Supplied by the caller at construction; nothing here recomputes it from a dependency list,
    /// so it can differ from the real number.
    /// </summary>
    public int DependenciesCount { get; set; }
}
