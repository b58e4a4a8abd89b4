/*
 * CocoaPods execution environment, keyed by DependencyType.COCOAPODS. Unlike the parameterless
 * environments, it passes an allocation flag to the base, which the shared static instance sets to
 * true.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.CocoaPods;

[ExcludeFromCodeCoverage]
internal sealed class CocoaPods : ExecutionEnvironment
{
    internal CocoaPods(bool allocateEnvironment)
        : base(DependencyType.COCOAPODS, "cx-cocoapods-cli:3438b0d", allocateEnvironment) { }

    protected override string MemoryRequest => "15Mi";
    protected override string MemoryLimit => "30Mi";
    protected override string CpuRequest => "20m";
}
