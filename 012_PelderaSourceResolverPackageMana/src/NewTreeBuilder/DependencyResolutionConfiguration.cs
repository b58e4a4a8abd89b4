/*
 * Holds per-key ResolveOptions and a list of entries to ignore; both collections start empty and
 * are exposed mutable for callers to fill.
 */
using Peldera.SourceResolver.PackageManagersDomain.Models;
using System.Collections.Generic;

namespace Peldera.SourceResolver.PackageManagersDomain.NewTreeBuilder;

public sealed class DependencyResolutionConfiguration
{
    public Dictionary<string, ResolveOptions> FileResolveConfigurations { get; }
    public List<string> IgnoreFiles { get; }

    public DependencyResolutionConfiguration()
    {
        FileResolveConfigurations = new Dictionary<string, ResolveOptions>();
        IgnoreFiles = new List<string>();
    }
}
