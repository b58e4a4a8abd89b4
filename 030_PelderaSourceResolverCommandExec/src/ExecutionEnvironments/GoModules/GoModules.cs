/*
 * Go modules execution environment, keyed by DependencyType.GOMODULES. It passes its allocation
 * flag to the base, and its 3072Mi memory limit is the highest among these environments.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.GoModules;

[ExcludeFromCodeCoverage]
internal sealed class GoModules : ExecutionEnvironment
{
    internal GoModules(bool allocateEnvironment)
        : base(DependencyType.GOMODULES, "cx-gomodules-cli:2418294", allocateEnvironment) { }

    protected override string MemoryRequest => "200Mi";
    protected override string MemoryLimit => "3072Mi";
    protected override string CpuRequest => "500m";
}
