/*
 * Contract for building Maven command strings: a dependency:tree call with an optional settings
 * file, and maven-resolver calls for dependencies and for repositories.
 */
namespace Peldera.SourceResolver.Maven.CommandGenerator;

internal interface IMavenCommandGenerator
{
    string BuildArgs(string configFilePath, string additionalArguments);
    string BuildResolveDependenciesNativeApiArgs(string relativeFilePath, string localRepositoryFolder, string outputFilePath, bool ignorePrivateRepos);
    string BuildResolveRepositoriesNativeApiArgs(string relativeFilePath, string localRepositoryFolder, string outputFilePath);
}
