/*
 * Python 2 execution environment, keyed by DependencyType.PYTHON. It shares its resource strings
 * and image tag with Python3, and its allocation flag stays false.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Python;

[ExcludeFromCodeCoverage]
internal sealed class Python2 : ExecutionEnvironment
{
    internal Python2()
        : base(DependencyType.PYTHON, "cx-pip2-cli:15b3616") { }

    protected override string MemoryRequest => "280Mi";
    protected override string MemoryLimit => "560Mi";
    protected override string CpuRequest => "1370m";
}
