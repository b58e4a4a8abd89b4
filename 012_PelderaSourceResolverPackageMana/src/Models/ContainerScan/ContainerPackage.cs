/*
 * Describes one package found in a container: name, version, type, optional source name and
 * version, and licenses.
 */
using Newtonsoft.Json;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.ContainerScan;

public sealed class ContainerPackage
{
    public string Name { get; }
    public string Version { get; }
    public string Type { get; }
    public string SourceName { get; }
    public string SourceVersion { get; }
    public List<string> Licenses { get; set; }

    [JsonConstructor]
    public ContainerPackage(string name, string version, string type, string? sourceName = default,
        string? sourceVersion = default, List<string>? licenses = default)
    {
        Name = name;
        Version = version;
        Type = type;
        // SourceName and SourceVersion stay null when not supplied, while an omitted license list
        // becomes an empty list, so only Licenses can be enumerated without a null check.
        SourceName = sourceName;
        SourceVersion = sourceVersion;
        Licenses = licenses ?? new();
    }
}
