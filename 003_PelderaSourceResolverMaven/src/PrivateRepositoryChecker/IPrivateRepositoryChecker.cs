/*
 * Contract reporting whether the given manifest's project uses private repositories.
 */
using System.Threading.Tasks;

namespace Peldera.SourceResolver.Maven.PrivateRepositoryChecker;

public interface IPrivateRepositoryChecker
{
    Task<bool> HasPrivateRepositories(string workingDirectory, string relativeFilePath);
}
