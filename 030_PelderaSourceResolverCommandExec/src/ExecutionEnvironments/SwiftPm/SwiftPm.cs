/*
 * Swift package manager execution environment, keyed by DependencyType.SWIFTPM, with an image
 * reference and fixed resource strings. Its allocation flag stays false.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.SwiftPm;

[ExcludeFromCodeCoverage]
internal sealed class SwiftPm : ExecutionEnvironment
{
    internal SwiftPm()
        : base(DependencyType.SWIFTPM, "cx-swiftpm-cli:7c996c3") { }

    protected override string MemoryRequest => "125Mi";
    protected override string MemoryLimit => "200Mi";
    protected override string CpuRequest => "880m";
}
