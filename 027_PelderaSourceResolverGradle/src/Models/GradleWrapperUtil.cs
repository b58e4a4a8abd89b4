/*
 * Reads and edits the Gradle wrapper files under a project directory through an injected file
 * system. It checks that a launcher script, the wrapper jar and gradle-wrapper.properties all
 * exist. It finds the distributionUrl line in the properties file together with its position and
 * extracts the major Gradle version from that URL. It also rewrites single lines of the properties
 * file in place.
 */
using System;
using System.IO.Abstractions;
using System.Linq;
using System.Text.RegularExpressions;
using Peldera.SourceResolver.PackageManagersDomain;
using Peldera.SourceResolver.PackageManagersDomain.Exceptions;

namespace Peldera.SourceResolver.Gradle.Models;

public sealed class GradleWrapperUtil
{
    private readonly IFileSystem _fileSystem;

    private static readonly string WrapperJarPath = System.IO.Path.Combine("gradle", "wrapper", "gradle-wrapper.jar");

    private static readonly string WrapperPropertiesPath = System.IO.Path.Combine("gradle", "wrapper", "gradle-wrapper.properties");

    private const string DistributionUrlKey = "distributionurl";

    private const string VersionGroupKey = "Version";

    /// <summary>
    /// Captures the digits after the first hyphen whose remaining text runs to .zip with no '/', so
    /// a file name shaped like gradle-&lt;major&gt;.&lt;minor&gt;-bin.zip yields only the major
    /// number. The regex is built on first use.
    /// </summary>
    private static readonly Lazy<Regex> LazyGradleVersionRegex = new Lazy<Regex>(() => new Regex("-(?<Version>\\d+)[^\\/]*\\.zip$"));

    public GradleWrapperUtil(IFileSystem fileSystem)
    {
        _fileSystem = fileSystem;
    }

    public bool IsWrapperInstalled(string baseDirectory)
    {
        // Either gradlew or gradlew.bat is enough, but the jar and the properties file are both
        // required.
        if ((_fileSystem.File.Exists(_fileSystem.Path.Combine(baseDirectory, "gradlew")) || _fileSystem.File.Exists(_fileSystem.Path.Combine(baseDirectory, "gradlew.bat"))) && _fileSystem.File.Exists(_fileSystem.Path.Combine(baseDirectory, WrapperJarPath)))
        {
            return _fileSystem.File.Exists(_fileSystem.Path.Combine(baseDirectory, WrapperPropertiesPath));
        }
        return false;
    }

    /// <summary>
    /// The key match is a case-insensitive prefix test on the raw line, so the key must start the
    /// line; with no match FirstOrDefault returns (null, 0).
    /// </summary>
    public (string line, int index) GetDistributionUrlEntry(string basePath)
    {
        return (from x in ReadLines(basePath).Select<string, (string line, int index)>((string line, int index) => (line, index))
                where x.line.ToLower().StartsWith(DistributionUrlKey)
                select x).FirstOrDefault();
    }

    public int EvaluateGradleVersionInUse(string baseDirectory)
    {
        string line = GetDistributionUrlEntry(baseDirectory).line;
        if (string.IsNullOrWhiteSpace(line))
        {
            throw new PrerequisiteException("Cannot find the Gradle wrapper distribution URL inside the directory " + baseDirectory, ResolvingModuleType.Gradle);
        }
        Match match = LazyGradleVersionRegex.Value.Match(line);
        if (!match.Success || !match.Groups[VersionGroupKey].Success)
        {
            // A URL whose file name does not fit the pattern yields 0 instead of an error, whereas
            // a missing or blank line throws above.
            return 0;
        }
        return int.Parse(match.Groups[VersionGroupKey].Value);
    }

    /// <summary>
    /// Reads the whole file again, overwrites the entry at index (an index outside the array
    /// throws), and writes every line back.
    /// </summary>
    public void ReplaceLine(string basePath, string text, int index)
    {
        string[] lines = ReadLines(basePath);
        lines[index] = text;
        WriteLines(basePath, lines);
    }

    private string[] ReadLines(string basePath)
    {
        return _fileSystem.File.ReadAllLines(_fileSystem.Path.Combine(basePath, WrapperPropertiesPath));
    }

    private void WriteLines(string basePath, System.Collections.Generic.IEnumerable<string> lines)
    {
        _fileSystem.File.WriteAllLines(_fileSystem.Path.Combine(basePath, WrapperPropertiesPath), lines);
    }
}
