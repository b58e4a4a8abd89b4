/*
 * CPAN execution environment. The class is public, but its constructor is internal, so only this
 * assembly can create instances.
 */
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Cpan;

public sealed class Cpan : ExecutionEnvironment
{
    internal Cpan()
        : base(DependencyType.CPAN, "cx-cpan-cli:f14bb96") { }

    protected override string MemoryRequest => "125Mi";
    protected override string MemoryLimit => "200Mi";
    protected override string CpuRequest => "880m";
}
