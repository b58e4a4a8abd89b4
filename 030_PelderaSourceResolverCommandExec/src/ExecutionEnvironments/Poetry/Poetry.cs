/*
 * Poetry execution environment, keyed by DependencyType.POETRY, with an image reference and fixed
 * resource strings. Its allocation flag stays false because none is passed.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Poetry;

[ExcludeFromCodeCoverage]
internal sealed class Poetry : ExecutionEnvironment
{
    internal Poetry()
        : base(DependencyType.POETRY, "cx-poetry-cli:56e0ae2") { }

    protected override string MemoryRequest => "15Mi";
    protected override string MemoryLimit => "200Mi";
    protected override string CpuRequest => "935m";
}
