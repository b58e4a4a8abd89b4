/*
 * Carries the absolute manifest path, the sibling poetry.lock path when one exists, and the skip
 * flag, tagged with POETRY and the resolver's registration name.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Poetry;

public sealed class PoetryResolveOptions : ResolveOptions
{
    public string ManifestFile { get; }
    /// <summary>
    /// Null means no lock file was found, which makes PoetryService run poetry install first.
    /// </summary>
    public string? LockFile { get; }
    /// <summary>
    /// True when the manifest path equals LockFile; the resolver then reports ShouldNotBeResolved.
    /// </summary>
    public bool FileShouldNotBeResolved { get; }

    public PoetryResolveOptions(string manifestFile, string? lockFile = null, bool fileShouldNotBeResolved = false) :
        base(DependencyType.POETRY, nameof(PoetryDependencyResolver))
    {
        ManifestFile = manifestFile;
        LockFile = lockFile;
        FileShouldNotBeResolved = fileShouldNotBeResolved;
    }
}
