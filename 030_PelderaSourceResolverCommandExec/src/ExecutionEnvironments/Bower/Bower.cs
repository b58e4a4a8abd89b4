/*
 * Bower execution environment, keyed by DependencyType.BOWER, with an image reference as its value
 * and fixed memory and CPU strings. Its allocation flag stays false.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Bower;

[ExcludeFromCodeCoverage]
internal sealed class Bower : ExecutionEnvironment
{
    internal Bower()
        : base(DependencyType.BOWER, "cx-bower-cli:678df6b") { }

    protected override string MemoryRequest => "34Mi";
    protected override string MemoryLimit => "66Mi";
    protected override string CpuRequest => "194m";
}
