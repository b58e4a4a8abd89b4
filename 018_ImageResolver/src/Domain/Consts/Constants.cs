namespace ImageResolver.Domain.Consts;

public static class Constants
{
    /// <summary>
    /// Key of a finished image name among the image properties gathered from YAML; keys starting
    /// with it ("ImageFullName:...") hold further finished names.
    /// </summary>
    public const string ImageFullName = "ImageFullName";

    public const string LatestTag = "latest";
}
