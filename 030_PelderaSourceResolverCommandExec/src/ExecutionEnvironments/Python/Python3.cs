/*
 * Python 3 execution environment, keyed by DependencyType.PYTHON. It is the only Python variant
 * that passes an allocation flag, which the shared instance sets to true.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Python;

[ExcludeFromCodeCoverage]
internal sealed class Python3 : ExecutionEnvironment
{
    internal Python3(bool allocateEnvironment)
        : base(DependencyType.PYTHON, "cx-pip3-cli:15b3616", allocateEnvironment) { }

    protected override string MemoryRequest => "280Mi";
    protected override string MemoryLimit => "560Mi";
    protected override string CpuRequest => "1370m";
}
