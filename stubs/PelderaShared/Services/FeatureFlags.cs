/*
 * Stand-in for the maker's feature-flag service client (Peldera.FeatureFlags): a flag is on when
 * the environment variable of the same name is "true" (or "1").
 */
namespace Peldera.FeatureFlags;

public interface IContextFeatureFlagsEvaluator
{
    bool IsFlagEnabled(string flag, string tenantId, string projectId, string userId, string context);
}

public sealed class EnvironmentFeatureFlagsEvaluator : IContextFeatureFlagsEvaluator
{
    public bool IsFlagEnabled(string flag, string tenantId, string projectId, string userId, string context)
    {
        var value = Environment.GetEnvironmentVariable(flag);
        return value != null && (value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "1");
    }
}
