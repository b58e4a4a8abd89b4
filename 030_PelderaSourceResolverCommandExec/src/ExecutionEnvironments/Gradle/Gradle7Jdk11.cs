/*
 * Gradle JDK 11 execution environment, keyed by DependencyType.GRADLE. It is the only Gradle
 * variant that takes an allocation flag, which the shared instance sets to true.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Gradle;

[ExcludeFromCodeCoverage]
internal sealed class Gradle7Jdk11 : ExecutionEnvironment
{
    internal Gradle7Jdk11(bool allocateEnvironment)
        : base(DependencyType.GRADLE, "cx-gradle-jdk11-cli:285a0c1", allocateEnvironment) { }

    protected override string MemoryRequest => "1040Mi";
    protected override string MemoryLimit => "2032Mi";
    protected override string CpuRequest => "3200m";
}
