/*
 * Gradle JDK 8 execution environment. It shares the GRADLE key and resource strings with the other
 * Gradle variants, and its allocation flag stays false.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Gradle;

[ExcludeFromCodeCoverage]
internal sealed class Gradle7Jdk8 : ExecutionEnvironment
{
    internal Gradle7Jdk8()
        : base(DependencyType.GRADLE, "cx-gradle-jdk8-cli:285a0c1") { }

    protected override string MemoryRequest => "1040Mi";
    protected override string MemoryLimit => "2032Mi";
    protected override string CpuRequest => "3200m";
}
