/*
 * Composer execution environment, keyed by DependencyType.COMPOSER, with an image reference and
 * fixed resource strings. Its allocation flag stays false because none is passed.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Composer;

[ExcludeFromCodeCoverage]
internal sealed class Composer : ExecutionEnvironment
{
    internal Composer()
        : base(DependencyType.COMPOSER, "cx-composer-cli:3092757") { }

    protected override string MemoryRequest => "39Mi";
    protected override string MemoryLimit => "200Mi";
    protected override string CpuRequest => "170m";
}
