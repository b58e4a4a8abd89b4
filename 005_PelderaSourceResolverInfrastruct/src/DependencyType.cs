/*
 * Enumerates the package ecosystems and dependency sources, such as Maven, NPM and Docker, used as
 * keys elsewhere.
 */
namespace Peldera.SourceResolver.Infrastructure
{
    public enum DependencyType
    {
        BOWER, MAVEN, NPM, NUGET, PYTHON, GRADLE, YARN, COMPOSER, SBT, DOCKER, LERNA, IVY, COCOAPODS, CARTHAGE, SWIFTPM, GOMODULES, RUBYGEMS, POETRY, UNITY, CPAN
    }
}
