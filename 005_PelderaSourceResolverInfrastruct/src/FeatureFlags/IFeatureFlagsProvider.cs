/*
 * Stores feature flags derived from scan arguments and returns them to later readers.
 */
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Infrastructure.FeatureFlags
{
    public interface IFeatureFlagsProvider
    {
        void SetFeatureFlags(IScanArguments scanArguments);
        IFeatureFlags GetFeatureFlags();
    }
}
