/*
 * Immutable per-manifest npm settings, tagged through the base constructor with the NPM dependency
 * type and the NpmDependencyResolver name.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Npm;

public sealed class NpmResolveOptions : ResolveOptions
{
    public bool UseLerna { get; }
    public bool LernaHoist { get; }
    public string? ConfigFileFullPath { get; }
    /// <summary>
    /// The analyzer fills this with the folder npm reports for the package lock. It stays empty
    /// when the manifest was not resolvable.
    /// </summary>
    public string PackageLockDirectory { get; }
    public bool PackageLockOnlyNotAllowed { get; }
    /// <summary>
    /// The analyzer sets this to true only when the working directory equals the package-lock
    /// folder.
    /// </summary>
    public bool InstallDependenciesAllowed { get; }
    public bool HasWorkspaces { get; }

    /// <summary>
    /// The parameter order differs from the property order, with hasWorkspaces third, so positional
    /// callers must follow this signature.
    /// </summary>
    public NpmResolveOptions(bool useLerna,
        bool lernaHoist,
        bool hasWorkspaces,
        string packageLockDirectory,
        bool packageLockOnlyNotAllowed,
        bool installDependenciesAllowed,
        string? configFileFullPath = null)
        : base(DependencyType.NPM, nameof(NpmDependencyResolver))
    {
        UseLerna = useLerna;
        LernaHoist = lernaHoist;
        HasWorkspaces = hasWorkspaces;
        ConfigFileFullPath = configFileFullPath;
        PackageLockDirectory = packageLockDirectory;
        PackageLockOnlyNotAllowed = packageLockOnlyNotAllowed;
        InstallDependenciesAllowed = installDependenciesAllowed;
    }
}
