/*
 * Minimal manifest model holding the package name and its dependency and devDependency maps of
 * name to version range.
 */
using System.Diagnostics.CodeAnalysis;

namespace Peldera.SourceResolver.Bower.Models;

[SuppressMessage("Usage", "CA2227:Collection properties should be read only", Justification = "Generated DTO from file")]
public sealed class PackageJsonDto
{
    public string? Name { get; set; }
    public Dictionary<string, string>? Dependencies { get; set; }
    public Dictionary<string, string>? DevDependencies { get; set; }
}
