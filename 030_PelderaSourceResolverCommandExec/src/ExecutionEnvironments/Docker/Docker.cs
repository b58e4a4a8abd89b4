/*
 * Docker execution environment, keyed by DependencyType.DOCKER, with an image reference and the
 * largest fixed memory limit among these environments.
 */
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Docker;

internal sealed class Docker : ExecutionEnvironment
{
    internal Docker()
        : base(DependencyType.DOCKER, "cx-imageresolver-cli:0ac938f") { }

    protected override string MemoryRequest => "480Mi";
    protected override string MemoryLimit => "1000Mi";
    protected override string CpuRequest => "320m";
}
