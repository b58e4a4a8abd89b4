/*
 * Loads a configuration file from a path that may be null, may return no configuration, and
 * exposes whether the result is valid and supported.
 */
#nullable enable
namespace ScaResolver.Configuration
{
    public interface IConfigurationLoader
    {
        bool IsConfigurationValid { get; }
        bool IsConfigurationSupported { get; }

        IScaResolverConfiguration? LoadConfiguration(string? configFilePath);
        void SetPropertiesDefaultValues(IScaResolverConfiguration scaResolverConfiguration);

    }
}
