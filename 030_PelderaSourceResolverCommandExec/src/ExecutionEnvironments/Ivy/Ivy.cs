/*
 * Ivy execution environment, keyed by DependencyType.IVY, with an image reference and fixed
 * resource strings. Its allocation flag stays false because none is passed.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Ivy;

[ExcludeFromCodeCoverage]
internal sealed class Ivy : ExecutionEnvironment
{
    internal Ivy()
        : base(DependencyType.IVY, "cx-ivy-cli:85b09a3") { }

    protected override string MemoryRequest => "15Mi";
    protected override string MemoryLimit => "200Mi";
    protected override string CpuRequest => "200m";
}
