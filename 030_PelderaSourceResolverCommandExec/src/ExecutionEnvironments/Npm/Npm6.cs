/*
 * Npm 6 execution environment, keyed by DependencyType.NPM. It passes its allocation flag to the
 * base and shares its key with Npm7.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Npm;

[ExcludeFromCodeCoverage]
internal sealed class Npm6 : ExecutionEnvironment
{
    internal Npm6(bool allocateEnvironment)
        : base(DependencyType.NPM, "cx-npm-cli:4173d3e", allocateEnvironment) { }

    protected override string MemoryRequest => "420Mi";
    protected override string MemoryLimit => "840Mi";
    protected override string CpuRequest => "600m";
}
