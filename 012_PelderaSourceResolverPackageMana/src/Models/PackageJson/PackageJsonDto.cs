/*
 * Holds fields read from a package manifest; both dependency maps start empty, and Workspaces is
 * typed object so any JSON shape fits.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.PackageJson;

public sealed class PackageJsonDto
{
    public string Name { get; set; }

    public string Version { get; set; }

    public Dictionary<string, string> Dependencies { get; set; } = new();

    public Dictionary<string, string> DevDependencies { get; set; } = new();

    public object Workspaces { get; set; }
}
