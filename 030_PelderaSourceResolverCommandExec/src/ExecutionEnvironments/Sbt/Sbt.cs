/*
 * SBT execution environment, keyed by DependencyType.SBT, with an image reference and fixed
 * resource strings. Its allocation flag stays false because none is passed.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Sbt;

[ExcludeFromCodeCoverage]
internal sealed class Sbt : ExecutionEnvironment
{
    internal Sbt()
        : base(DependencyType.SBT, "cx-sbt-cli:a63e16f") { }

    protected override string MemoryRequest => "570Mi";
    protected override string MemoryLimit => "1000Mi";

    protected override string CpuRequest => "1650m";
}
