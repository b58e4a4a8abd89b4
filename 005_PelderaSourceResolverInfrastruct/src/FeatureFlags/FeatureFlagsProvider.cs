/*
 * Evaluates a fixed set of named flags for the tenant of a scan and keeps the result in
 * async-local storage, so scans on separate async flows each see their own flags. SetFeatureFlags
 * must run within the scan's flow before GetFeatureFlags; otherwise the shared all-false default
 * is returned.
 */
using System.Threading;
using Peldera.FeatureFlags;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace Peldera.SourceResolver.Infrastructure.FeatureFlags;

public sealed class FeatureFlagsProvider : IFeatureFlagsProvider
{
    /// <summary>
    /// AsyncLocal values flow into awaited continuations and tasks started after the set, but a
    /// value set inside a child flow does not flow back to the caller.
    /// </summary>
    private readonly AsyncLocal<Infrastructure.FeatureFlags.IFeatureFlags> _featureFlags;
    private readonly IContextFeatureFlagsEvaluator _featureFlagsEvaluator;

    private static readonly Infrastructure.FeatureFlags.IFeatureFlags DefaultFeatureFlags = new Infrastructure.FeatureFlags.FeatureFlags();

    public FeatureFlagsProvider(IContextFeatureFlagsEvaluator featureFlagsEvaluator)
    {
        _featureFlags = new AsyncLocal<Infrastructure.FeatureFlags.IFeatureFlags>();
        _featureFlagsEvaluator = featureFlagsEvaluator;
    }

    public void SetFeatureFlags(IScanArguments scanArguments)
    {
        const string topologyResolutionFeatureFlag = "EnableTopologyResolution";
        const string mavenTemplateFeatureFlag = "MavenTemplateEnabled";
        const string cpanEnabled = "SCA_CPAN_ENABLED";
        const string sourceResolverJava17Enabled = "SourceResolverJava17Enabled";
        const string dotnet8Enabled = "SCA_DOTNET8_ENABLED";

        // A fresh object replaces the previous value instead of mutating it, so flows that
        // captured an earlier value keep it.
        _featureFlags.Value = new Infrastructure.FeatureFlags.FeatureFlags
        {
            SourceResolverJava17Enabled = GetFlagValue(sourceResolverJava17Enabled, _featureFlagsEvaluator, scanArguments),
            TopologyResolutionEnabled = GetFlagValue(topologyResolutionFeatureFlag, _featureFlagsEvaluator, scanArguments),
            MavenTemplateEnabled = GetFlagValue(mavenTemplateFeatureFlag, _featureFlagsEvaluator, scanArguments),
            CpanEnabled = GetFlagValue(cpanEnabled, _featureFlagsEvaluator, scanArguments),
             Dotnet8Enabled = GetFlagValue(dotnet8Enabled, _featureFlagsEvaluator, scanArguments),
        };
    }

    private bool GetFlagValue(string flag, IContextFeatureFlagsEvaluator featureFlagsEvaluator, IScanArguments scanArguments)
    {
        // Only the tenant id distinguishes evaluations; the other three context arguments are
        // always empty.
        return featureFlagsEvaluator.IsFlagEnabled(
            flag,
            scanArguments.TenantId,
            string.Empty,
            string.Empty,
            string.Empty);
    }

    public Infrastructure.FeatureFlags.IFeatureFlags GetFeatureFlags() => _featureFlags.Value ?? DefaultFeatureFlags;
}
