namespace Peldera.SourceResolver.Carthage.Cache
{
    using Peldera.Infra;
    
    /// <summary>
    /// Interface to configure the communication to the distributed cache provider.
    /// </summary>
    public interface ICarthageCacheConfiguration
    {
        /// <summary>
        /// An int holds up to about 24.8 days in milliseconds, which limits how long an entry can
        /// be kept.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = 604800000)]
        int CarthageCacheExpirationTime { get; set; } // 7 days as milliseconds

        /// <summary>
        /// Changing the prefix makes existing entries unreachable, since every key begins with it.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "CARTHAGE_DATA_")]
        string CarthageCacheKeyPrefix { get; set; }
    }
}
