/*
 * Holds one container layer's parent layer id and its packages, turning a null parent id into an
 * empty string and null packages into an empty list.
 */
using Newtonsoft.Json;

namespace Peldera.SourceResolver.PackageManagersDomain.Models.ContainerScan;

public sealed class ContainerLayer
{
    public string ParentLayerId { get; }
    public IEnumerable<ContainerPackage> Packages { get; }

    [JsonConstructor]
    public ContainerLayer(string parentLayerId, IEnumerable<ContainerPackage>? packages = default)
    {
        ParentLayerId = parentLayerId ?? String.Empty;
        Packages = packages ?? new List<ContainerPackage>();
    }
}
