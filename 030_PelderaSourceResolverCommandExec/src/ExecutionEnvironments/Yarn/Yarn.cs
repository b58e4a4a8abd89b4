/*
 * Yarn execution environment, keyed by DependencyType.YARN, with an image reference and fixed
 * resource strings. Its allocation flag stays false because none is passed.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Yarn;

[ExcludeFromCodeCoverage]
internal sealed class Yarn : ExecutionEnvironment
{
    internal Yarn()
        : base(DependencyType.YARN, "cx-yarn-cli:a39fa97") { }

    protected override string MemoryRequest => "850Mi";
    protected override string MemoryLimit => "1700Mi";
    protected override string CpuRequest => "1130m";
}
