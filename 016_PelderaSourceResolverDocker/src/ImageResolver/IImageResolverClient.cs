using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.SourceResolver.PackageManagersDomain.Models.ContainerScan;

namespace Peldera.SourceResolver.Docker.ImageResolver;

/// <summary>
/// Provides a way for searching docker images based on docker files path.
/// </summary>
public interface IImageResolverClient
{
    /// <summary>
    /// Resolve docker images.
    /// </summary>
    /// <param name="baseDirectory">Root directory of the repository</param>
    /// <param name="scanId">Unique scan id</param>
    /// <param name="tenantId">Tenant id</param>
    /// <param name="dockerImages">List of images to search</param>
    /// <param name="dockerFiles">Relative paths of Docker files (optional)</param>
    /// <param name="settingsFiles">Relative paths of settings (optional)</param>
    /// <returns>A collection of the repositories metadata after the resolution</returns>
    Task<ContainerResolutionResult> Resolve(
        string baseDirectory,
        string scanId,
        string tenantId,
        IEnumerable<string>? dockerImages = null,
        IEnumerable<string>? dockerFiles = null,
        IEnumerable<string>? settingsFiles = null);
}
