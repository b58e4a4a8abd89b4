/*
 * Per-manifest settings built by the analyzer and read by the resolver: the manifest path, the
 * lock file path with a flag saying whether it exists, and the bundled package.json paths, which
 * default to empty. They are tagged as the UNITY type for the resolver named
 * UnityDependencyResolver.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Unity;

public sealed class UnityResolveOptions(
    string manifestFile,
    string? lockFile = null,
    bool hasLockFile = false,
    IEnumerable<string>? transitiveManifestPaths = null)
    : ResolveOptions(DependencyType.UNITY, nameof(UnityDependencyResolver))
{
    public string ManifestFile { get; } = manifestFile;

    public string? LockFile { get; } = lockFile;

    public bool HasLockFile { get; } = hasLockFile;

    public IEnumerable<string> TransitiveManifestPaths { get; } = transitiveManifestPaths ?? new List<string>();
}
