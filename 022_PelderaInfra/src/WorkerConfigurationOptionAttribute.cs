/*
 * A configuration option attribute that also records a worker Type.
 */
namespace Peldera.Infra;

[AttributeUsage(AttributeTargets.Property)]
public sealed class WorkerConfigurationOptionAttribute : ConfigurationOptionsAttribute
{
    public Type WorkerType { get; set; }
}
