using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver;

/// <summary>
/// Entry point of the source resolution: analyzes the files of a scan path and resolves the
/// dependencies of every manifest found in it.
/// </summary>
public interface ISourceResolver
{
    Task<ScanResult> ScanProjectAsync(string scanPath, string internalExecutionId, ScanArguments scanArguments,
        IPrivateDependencyInfo privateDependencyInfo = null);
}
