using ImageResolver.Domain.Consts;

namespace ImageResolver.Domain.Models;

/// <summary>
/// An image name and the file, relative to the project folder, that refers to it (empty for an
/// image given by the user).
/// </summary>
public class ImagePath
{
    public string Image { get; set; }
    public string Path { get; set; }
    public ImageOrigin ImageOrigin { get; set; }
}
