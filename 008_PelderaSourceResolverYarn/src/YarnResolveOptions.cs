/*
 * Carries per-file Yarn inputs: a workspace map and optional config file paths. Null arguments
 * become an empty dictionary or empty strings, so consumers never see null, and an empty path
 * makes the resolver fall back to the default .yarnrc location.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.Yarn;

public sealed class YarnResolveOptions : ResolveOptions
{
    public IDictionary<string, string> Workspaces { get; }
    public string YarnRc { get; }
    public string YarnRcYml { get; }

    public YarnResolveOptions(IDictionary<string, string>? workspaces = default,
        string? yarnRc = default, string? yarnRcYml = default) : base(DependencyType.YARN, "YarnDependencyResolver")
    {
        Workspaces = workspaces ?? new Dictionary<string, string>();
        YarnRc = yarnRc ?? string.Empty;
        YarnRcYml = yarnRcYml ?? string.Empty;
    }
}
