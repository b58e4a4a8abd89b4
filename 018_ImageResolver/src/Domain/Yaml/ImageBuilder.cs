using ImageResolver.Domain.Consts;
using ImageResolver.Domain.Models;

namespace ImageResolver.Domain.Yaml;

/// <summary>
/// Builds image infos from the image properties gathered from a YAML file.
/// </summary>
public static class ImageBuilder
{
    private static readonly string[] NameKeys = { "repository", "name", "image", "imagename" };
    private static readonly string[] TagKeys = { "tag", "version" };

    /// <summary>
    /// Every finished name (keys starting with "ImageFullName") gives an image, and the parts
    /// "registry", "repository"/"name"/"image", "tag"/"version" and "digest" give one more.
    /// </summary>
    public static IEnumerable<ImageInfo> BuildImageInfosFromYamlObject(Dictionary<string, string> imageProperties,
        string file, ImageOrigin imageOrigin)
    {
        var imageInfos = BuildImageInfosForMultipleImageStrings(imageProperties, file, imageOrigin).ToList();

        var parts = imageProperties
            .Where(p => !p.Key.StartsWith(Constants.ImageFullName) && !string.IsNullOrWhiteSpace(p.Value))
            .GroupBy(p => p.Key.ToLowerInvariant())
            .ToDictionary(g => g.Key, g => g.First().Value.Trim());

        var name = NameKeys.Select(k => parts.GetValueOrDefault(k)).FirstOrDefault(v => v != null);
        if (name == null)
        {
            return imageInfos;
        }

        var image = ImageInfo.Parse(name, file, imageOrigin);
        if (parts.TryGetValue("registry", out var registry))
        {
            image.Name = registry.TrimEnd('/') + "/" + image.Name;
        }

        image.Tag = TagKeys.Select(k => parts.GetValueOrDefault(k)).FirstOrDefault(v => v != null) ?? image.Tag;
        image.Digest = parts.GetValueOrDefault("digest") ?? image.Digest;
        if (string.IsNullOrEmpty(image.Tag) && string.IsNullOrEmpty(image.Digest))
        {
            image.Tag = Constants.LatestTag;
        }

        imageInfos.Add(image);
        return imageInfos;
    }

    /// <summary>
    /// One image per finished name (keys starting with "ImageFullName").
    /// </summary>
    public static IEnumerable<ImageInfo> BuildImageInfosForMultipleImageStrings(
        Dictionary<string, string> imageProperties, string file, ImageOrigin imageOrigin)
    {
        return imageProperties
            .Where(p => p.Key.StartsWith(Constants.ImageFullName) && !string.IsNullOrWhiteSpace(p.Value))
            .Select(p => ImageInfo.Parse(p.Value, file, imageOrigin))
            .ToList();
    }
}
