/*
 * Defines the file names for the package manifest, the Yarn lockfile and the two Yarn
 * configuration file forms.
 */
namespace Peldera.SourceResolver.Yarn;

public static class Constants
{
    public const string ManifestFileName = "package.json";
    public const string LockFileName = "yarn.lock";
    public const string ConfigurationFileName = ".yarnrc";
    public const string ConfigurationFileNameYml = ".yarnrc.yml";
}
