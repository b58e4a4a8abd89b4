using Peldera.Infra;

namespace Peldera.SourceResolver.Infrastructure.S3Storage
{
    /// <summary>
    /// Settings for a local S3-compatible service. All values default to empty.
    /// </summary>
    public interface ILocalStorageServiceConfiguration
    {
        /// <summary>
        /// For S3 local service
        /// </summary>
        [ConfigurationOptions(DefaultValue = "", AllowDefault = true)]
        string LocalAccessKey { get; }

        /// <summary>
        /// For S3 local service
        /// </summary>
        [ConfigurationOptions(DefaultValue = "", AllowDefault = true)]
        string LocalSecretKey { get; }

        /// <summary>
        /// For S3 local service
        /// </summary>
        [ConfigurationOptions(DefaultValue = "", AllowDefault = true)]
        string LocalRegion { get; }

        /// <summary>
        /// For S3 local service
        /// </summary>
        [ConfigurationOptions(DefaultValue = "", AllowDefault = true)]
        string LocalServerUrl { get; set; }
    }
}
