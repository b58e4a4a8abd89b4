using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.GoModules;

public sealed class GoModulesResolveOptions : ResolveOptions
{
    /// <summary>
    /// The "GoModulesDependencyResolver" string must match the named registration in
    /// GoModulesRegistrarModule.
    /// </summary>
    public GoModulesResolveOptions(string manifestFile, string? lockFile = null, bool fileShouldNotBeResolved = false)
        : base(DependencyType.GOMODULES, "GoModulesDependencyResolver")
    {
        ManifestFile = manifestFile;
        LockFile = lockFile;
        FileShouldNotBeResolved = fileShouldNotBeResolved;
    }

    public string ManifestFile { get; }
    public string? LockFile { get; }
    /// <summary>
    /// True for a go.sum that is its own lock file; the resolver then reports ShouldNotBeResolved.
    /// </summary>
    public bool FileShouldNotBeResolved { get; }
}
