/*
 * Declares the command-line flags that shape a scan: the required target directory, the exclusion
 * rules, whether to skip dev and test dependencies, archive extraction, container images, a
 * private package identity, and output and cache paths for container results.
 */
#nullable enable
using CommandLine;
using System.Collections.Generic;

namespace ScaResolver.CommandLineArgs.GeneralConfigurations;

public interface IScanConfigurationFlags
{
    /// <summary>
    /// Required = true makes parsing fail when no scan path is given.
    /// </summary>
    [Option('s', "scan-path", Required = true, HelpText = "Target directory to scan")]
    string ScanPath { get; set; }

    /// <summary>
    /// This flag has no Separator, so the comma-separated patterns arrive as one unsplit string,
    /// unlike the collection flags below.
    /// </summary>
    [Option('e', "excludes", HelpText = "File pattern to exclude from scan (comma separated)")]
    string? ExcludePatterns { get; set; }

    [Option("override-default-excludes", HelpText = "When set, only excludes folders or files defined by --excludes flag")]
    bool OverrideDefaultExcludes { get; set; }

    [Option('i', "ignore-dev-dependencies", Required = false, Default = false, HelpText = "If set, dev dependencies won't be listed")]
    bool IgnoreDevDependencies { get; set; }

    [Option("ignore-test-dependencies", Required = false, Default = false, HelpText = "If set, test dependencies won't be listed")]
    bool IgnoreTestDependencies { get; set; }

    /// <summary>
    /// When the flag is absent, the list holds zip, ear, war and gz. "--extract-archives zip,jar"
    /// replaces that list entirely with the two elements "zip" and "jar".
    /// </summary>
    [Option("extract-archives", Default = new[] { "zip", "ear", "war", "gz" }, Separator = ',', HelpText = "Comma separated archives extensions to be extracted")]
    ICollection<string> ExtractArchives { get; set; }

    [Option("extract-depth", Default = 1, HelpText = "Extraction depth level")]
    int ExtractDepth { get; set; }

    [Option("scan-containers", Default = false, Required = false, HelpText = "Enables container scan")]
    bool EnableContainerScan { get; set; }

    /// <summary>
    /// Images are split on commas. This list is declared nullable and has no Default, so it can be
    /// unset even when container scanning is enabled.
    /// </summary>
    [Option("images", Separator = ',', Required = false, HelpText = "Comma separated containers images to be scanned")]
    ICollection<string>? ContainersImages { get; set; }

    [Option("private-dependency-type", Required = false, HelpText = "Type of Private package being scanned, (Npm, Nuget, Maven, Python, Php, Ios, Go, Cpp, Ruby)")]
    string? PrivateDependencyType { get; set; }

    [Option("private-dependency-name", Required = false, HelpText = "Name of private package being scanned")]
    string? PrivateDependencyName { get; set; }

    [Option("private-dependency-version", Required = false, HelpText = "Version of private package being scanned")]
    string? PrivateDependencyVersion { get; set; }

    [Option("containers-result-path", HelpText = "Path to the file to save containers results")]
    string? ContainersResultPath { get; set; }

    [Option("containers-cache-path", HelpText = "Path to the directory where containers images cache will be written")]
    string? ContainersImagesCacheDirectory { get; set; }
}
