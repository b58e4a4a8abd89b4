namespace ImageResolver.Domain.Models;

/// <summary>
/// A package found in an image, linked to that image by <see cref="ImageId"/>.
/// </summary>
public class ContainerPackage
{
    public string Id { get; set; }
    public string ImageId { get; set; }
    public string Name { get; set; }
    public string Version { get; set; }
    public string Type { get; set; }
    public string SourceName { get; set; }
    public string SourceVersion { get; set; }
    public string Distribution { get; set; }
    public List<string> Licenses { get; set; } = new();
    public List<string> Locations { get; set; } = new();
}
