using ImageResolver.Domain.Consts;

namespace ImageResolver.Domain.Models;

/// <summary>
/// An image of the scan: its full name, name and tag, the distribution Syft reported, and where it
/// was referenced in the project.
/// </summary>
public class ContainerImage
{
    public string ImageId { get; set; }
    public string ImageName { get; set; }
    public string ImageTag { get; set; }
    public string Distribution { get; set; }
    public string Status { get; set; }
    public List<ImageLocation> ImageLocations { get; set; } = new();
}

public class ImageLocation
{
    public string Path { get; set; }
    public ImageOrigin Origin { get; set; }
}
