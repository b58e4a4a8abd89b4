/*
 * RubyGems execution environment, keyed by DependencyType.RUBYGEMS, with an image reference and
 * small fixed resource strings. Its allocation flag stays false.
 */
using System.Diagnostics.CodeAnalysis;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.RubyGems;

[ExcludeFromCodeCoverage]
internal sealed class RubyGems : ExecutionEnvironment
{
    internal RubyGems()
        : base(DependencyType.RUBYGEMS, "cx-ruby-cli:49eee1d") { }

    protected override string MemoryRequest => "15Mi";
    protected override string MemoryLimit => "200Mi";
    protected override string CpuRequest => "20m";
}
