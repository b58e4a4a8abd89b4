/*
 * Maven execution environment, keyed by DependencyType.MAVEN. It passes an allocation flag to the
 * base, which the shared instance sets to true. The property order does not matter.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Maven;

[ExcludeFromCodeCoverage]
internal sealed class Maven : ExecutionEnvironment
{
    internal Maven(bool allocateEnvironment)
        : base(DependencyType.MAVEN, "cx-maven-cli:8bf6250", allocateEnvironment) { }

    protected override string MemoryLimit => "500Mi";
    protected override string CpuRequest => "650m";
    protected override string MemoryRequest => "165Mi";
}
