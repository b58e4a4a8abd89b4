/*
 * A scan context that also carries the scan arguments and private dependency details; Deconstruct
 * lets callers write var (path, args) = context.
 */
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;

namespace Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration
{
    public interface IProjectContext : IScanContext
    {
        IScanArguments ScanArguments { get; }
        IPrivateDependencyInfo PrivateDependencyInfo { get; }

        void Deconstruct(out string projectPath, out IScanArguments scanArguments);
    }
}
