using ImageResolver.Domain.Models;

namespace ImageResolver.Domain;

/// <summary>
/// Result of a container scan: the images found in the project (and given by the user) and the
/// packages Syft read from them. Serialised to JSON as the containers result.
/// </summary>
public class ContainerResolution
{
    public List<ContainerImage> ContainerImages { get; set; } = new();
    public List<ContainerPackage> ContainerPackages { get; set; } = new();
}
