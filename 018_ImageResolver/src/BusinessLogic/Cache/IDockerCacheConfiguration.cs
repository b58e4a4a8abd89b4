using Peldera.Infra;

namespace ImageResolver.BusinessLogic.Cache;

public interface IDockerCacheConfiguration
{
    /// <summary>
    /// How long the packages read from an image are kept in the distributed cache.
    /// </summary>
    [ConfigurationOptions(AllowDefault = true, DefaultValue = 1440)]
    int ImageCacheExpirationInMinutes { get; }
}
