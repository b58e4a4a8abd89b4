/*
 * Nuget execution environment on the NUGET key. It passes its allocation flag to the base and
 * differs from NugetDotnet7 only in its image tag.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Nuget
{
    [ExcludeFromCodeCoverage]
    internal sealed class NugetDotnet8 : ExecutionEnvironment
    {
        internal NugetDotnet8(bool allocateEnvironment)
            : base(DependencyType.NUGET, "cx-nuget-cli:50b6060", allocateEnvironment)
        {
        }

        protected override string MemoryRequest => "610Mi";
        protected override string MemoryLimit => "1520Mi";
        protected override string CpuRequest => "570m";
    }
}
