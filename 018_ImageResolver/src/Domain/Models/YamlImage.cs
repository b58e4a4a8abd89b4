using ImageResolver.Domain.Consts;

namespace ImageResolver.Domain.Models;

/// <summary>
/// An image found in a YAML file (compose file or Helm template), with that file's path.
/// </summary>
public class YamlImage
{
    public string Image { get; set; }
    public string Location { get; set; }
    public ImageOrigin ImageOrigin { get; set; }

    public static YamlImage CreateFromImageInfo(ImageInfo imageInfo)
    {
        return new YamlImage
        {
            Image = imageInfo.FullName,
            Location = imageInfo.FilePath,
            ImageOrigin = imageInfo.ImageOrigin
        };
    }
}
