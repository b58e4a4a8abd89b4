/*
 * Static helpers for running Gradle: choosing the wrapper script or the gradle command, and
 * reading the Java major version from the error output of a Java version command.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Peldera.SourceResolver.CommandExecution;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;

namespace Peldera.SourceResolver.Gradle;

public static class GradleUtils
{
    /// <summary>
    /// Gives gradlew.bat on Windows and ./gradlew elsewhere, so the wrapper runs from the current
    /// directory; without a wrapper it gives plain gradle.
    /// </summary>
    public static string GetGradleExecutionModule(bool useWrapper) => useWrapper ? (OperatingSystem.IsWindows() ? "gradlew.bat" : "./gradlew") : "gradle";

    /// <summary>
    /// Matches a line containing "... version", or starting with openjdk, followed by the version
    /// number, which may be quoted if the same quote closes it.
    /// </summary>
    private static readonly Lazy<Regex> LazyJavaVersionRegex = new Lazy<Regex>(() =>
        new Regex("(.+ version|^(?i:openjdk)) (?<quote>\"|)(?<Version>\\d+)(\\.(?<SecondaryVersion>\\d+)\\..+)?\\k<quote>(?=\\s|$)", RegexOptions.Compiled));
    public static int ParseJavaVersion(CommandResult result)
    {
        // The first matching line of result.Error is used. If no line matches, a
        // PrerequisiteException is thrown.
        var javaVersion = result.Error.Split(Environment.NewLine).Select(line => LazyJavaVersionRegex.Value.Match(line)).FirstOrDefault(item => item.Success);
        if (javaVersion is not { Success: true } || !javaVersion.Groups["Version"].Success)
            throw new PrerequisiteException($"Could not evaluate the Java version from output: {result.Error}", ResolvingModuleType.Gradle);

        var version = int.Parse(javaVersion.Groups["Version"].Value);
        // Handles the 1.x numbering. For "1.8.0_292", Version is 1 and SecondaryVersion is 8, so 8
        // is returned, while "17.0.2" returns 17.
        if (version == 1 && !string.IsNullOrEmpty(javaVersion.Groups["SecondaryVersion"].Value))
            version = int.Parse(javaVersion.Groups["SecondaryVersion"].Value);
        return version;
    }
}
