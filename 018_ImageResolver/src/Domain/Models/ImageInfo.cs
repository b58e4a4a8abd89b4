using ImageResolver.Domain.Consts;

namespace ImageResolver.Domain.Models;

/// <summary>
/// An image reference split into name (with registry), tag and digest, with the file it was found
/// in.
/// </summary>
public class ImageInfo
{
    public string Name { get; set; }
    public string Tag { get; set; }
    public string Digest { get; set; }
    public string FilePath { get; set; }
    public ImageOrigin ImageOrigin { get; set; }

    public string FullName =>
        Name + (string.IsNullOrEmpty(Tag) ? "" : ":" + Tag) + (string.IsNullOrEmpty(Digest) ? "" : "@" + Digest);

    /// <summary>
    /// Splits "registry:5000/repo/app:tag@sha256:..." at the digest '@' and at the last ':' after
    /// the last '/'.
    /// </summary>
    public static ImageInfo Parse(string image, string filePath = null, ImageOrigin imageOrigin = default)
    {
        var name = image.Trim();
        string digest = null;
        string tag = null;

        var digestIndex = name.IndexOf('@');
        if (digestIndex >= 0)
        {
            digest = name[(digestIndex + 1)..];
            name = name[..digestIndex];
        }

        var tagIndex = name.LastIndexOf(':');
        if (tagIndex > name.LastIndexOf('/'))
        {
            tag = name[(tagIndex + 1)..];
            name = name[..tagIndex];
        }

        return new ImageInfo { Name = name, Tag = tag, Digest = digest, FilePath = filePath, ImageOrigin = imageOrigin };
    }
}
