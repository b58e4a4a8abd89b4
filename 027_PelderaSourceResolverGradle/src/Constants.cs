/*
 * Shared constants for the Gradle resolver: file names for manifests, settings, properties and the
 * wrapper, command-line argument text, Java home environment variable names, version thresholds,
 * version group keys and block-formatting strings.
 */
namespace Peldera.SourceResolver.Gradle;

public static class Constants
{
    public const string ManifestFileName = "build.gradle";
    public const string KtsManifestFileName = "build.gradle.kts";
    public const string SettingsFileName = "settings.gradle";
    public const string KtsSettingsFileName = "settings.gradle.kts";
    public const string PropertiesFileName = "gradle.properties";
    public const string WrapperJarFileName = "gradle-wrapper.jar";
    public const string WrapperPropertiesFileName = "gradle-wrapper.properties";
    public const string WrapperScriptUnixFileName = "gradlew";
    public const string WrapperScriptWindowsFileName = "gradlew.bat";

    /// <summary>
    /// Composite format with one placeholder that String.Format fills; for example the argument
    /// dependencies gives -q --no-daemon --no-parallel dependencies.
    /// </summary>
    public const string GradleDependencyTreeRunArgumentsFormat = "-q --no-daemon --no-parallel {0}";
    public const string GradleIgnoreProxyFlags = "-Dhttp.proxyHost -Dhttps.proxyHost";

    public const string Java17HomeVarName = "JAVA_HOME_17";
    public const string Java8HomeVarName = "JAVA_HOME_8";
    public const string JavaHomeVarName = "JAVA_HOME";

    public const int MinGradleVersionForJavaAbove8 = 5;
    public const int Java8Version = 8;

    /// <summary>
    /// Named keys for a primary and a secondary version value.
    /// </summary>
    public const string VersionGroupKey = "Version";
    public const string SecondaryVersionGroupKey = "SecondaryVersion";

    public const string DefaultTab = "    ";
    public const string BeginBlock = "{";
    public const string EndBlock = "}";
}
