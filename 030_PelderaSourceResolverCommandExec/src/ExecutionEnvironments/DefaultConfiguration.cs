// ReSharper disable once CheckNamespace

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

/// <summary>
/// Fallback environment built from a raw key with an empty image value. Its empty resource strings
/// make the base getters return their defaults: 200Mi, 3Gi and 200m.
/// </summary>
internal sealed class DefaultConfiguration : ExecutionEnvironment
{
    internal DefaultConfiguration(string key)
        : base(key) { }

    protected override string MemoryRequest => "";

    protected override string MemoryLimit => "";

    protected override string CpuRequest => "";
}
