/*
 * Declares the storage upload settings. Each setting allows a default: an empty bucket name, both
 * flags off and a 240-minute URL validity period.
 */
using Peldera.Infra;

namespace Peldera.SourceResolver.CommandExecution.Decorators;

public interface IS3Configuration
{
    [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
    string BucketName { get; set; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
    bool StoreManifestFiles { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
    bool UseCloudStorage { get; }

    [ConfigurationOptions(AllowDefault = true, DefaultValue = 240)]
    int UrlValidityPeriodInMinutes { get; }
}
