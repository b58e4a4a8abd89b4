/*
 * Two storage switches, one for keeping command output and one for choosing the storage backend;
 * each defaults to false when not configured.
 */
using Peldera.Infra;

namespace Peldera.SourceResolver.Infrastructure
{
    public interface IStorageConfig
    {
        [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
        public bool EnableCommandOutputStorage { get; set; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
        public bool UseMinioStorage { get; set; }
    }
}
