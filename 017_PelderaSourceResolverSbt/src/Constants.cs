/*
 * File names that sbt projects use for the build definition, build properties and sbt options.
 */
namespace Peldera.SourceResolver.Sbt;

public static class Constants
{
    public const string ManifestFileName = "build.sbt";
    public const string PropertiesFileName = "build.properties";
    public const string OptionsFileName = ".sbtopts";
}
