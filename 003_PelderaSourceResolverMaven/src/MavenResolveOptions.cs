/*
 * Per-manifest Maven options that carry whether to skip standard resolution for the native API,
 * plus the settings file path.
 */
namespace Peldera.SourceResolver.Maven;

public sealed class MavenResolveOptions : ResolveOptions
{
    public string ConfigFileFullPath { get; }
    public bool IgnorePrivateRepos { get; }

    public MavenResolveOptions(bool ignorePrivateRepos = false, string configFullPath = null)
        : base(DependencyType.MAVEN, nameof(MavenDependencyResolver))
    {
        IgnorePrivateRepos = ignorePrivateRepos;
        ConfigFileFullPath = configFullPath;
    }
}
