/*
 * Shared file names: the Maven manifest, the settings file and the dependency:tree output file.
 */
namespace Peldera.SourceResolver.Maven;

internal static class Constants
{
    public const string ManifestFileName = "pom.xml";
    public const string ConfigurationFileName = "settings.xml";
    public const string MavenDependencyTreeOutputFile = "dependency_tree.txt";
}
