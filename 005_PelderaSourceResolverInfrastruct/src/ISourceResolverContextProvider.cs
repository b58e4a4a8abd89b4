/*
 * Builds the per-scan contexts. It gives a user context from the scan arguments and,
 * asynchronously, a project context from the project root, a temporary files folder, the concrete
 * ScanArguments and private dependency details.
 */
using System.Threading.Tasks;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Infrastructure.UserContextConfiguration;

namespace Peldera.SourceResolver.Infrastructure
{
    public interface ISourceResolverContextProvider
    {
        IUserContext GetUserContext(IScanArguments scanArguments);
        Task<IProjectContext> CreateProjectContext(string projectRootPath, string temporaryFilesPath, ScanArguments scanArguments, IPrivateDependencyInfo privateDependencyInfo);
    }
}
