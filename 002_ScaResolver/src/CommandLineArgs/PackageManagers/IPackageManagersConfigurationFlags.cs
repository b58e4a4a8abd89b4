/*
 * Declares the per-package-manager command-line flags. These cover the Python version, one raw
 * parameter string for each supported package manager, Gradle scope and module filters, and paths
 * to a nuget CLI, Ivy report outputs and a custom .netrc file.
 */
#nullable enable

using System.Collections.Generic;
using Peldera.SourceResolver.Infrastructure;
using ScanArgumentsConfiguration = Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using CommandLine;

namespace ScaResolver.CommandLineArgs.PackageManagers;

public interface IPackageManagersConfigurationFlags
{
    /// <summary>
    /// Nullable so that an absent flag leaves no version chosen, and a later step can decide what
    /// to use instead.
    /// </summary>
    [Option("python-version", HelpText = "Python version used to scan (V2 or V3)", Required = false)]
    ScanArgumentsConfiguration.PythonVersion? PythonVersion { get; set; }

    /// <summary>
    /// Each of these parameter flags has no Separator, so the whole value arrives as one string.
    /// Parameters that contain spaces must be quoted on the command line so they reach the parser
    /// as a single argument. No Default is declared, so the parser supplies no value when a flag is
    /// absent.
    /// </summary>
    [Option("bower-parameters", HelpText = "Parameters to be passed to bower package manager directly", Required = false)]
    string BowerAdditionalParameters { get; set; }

    [Option("composer-parameters", HelpText = "Parameters to be passed to composer package manager directly", Required = false)]
    string ComposerAdditionalParameters { get; set; }

    [Option("gradle-parameters", HelpText = "Parameters to be passed to gradle package manager directly", Required = false)]
    string GradleAdditionalParameters { get; set; }

    [Option("lerna-parameters", HelpText = "Parameters to be passed to lerna package manager directly", Required = false)]
    string LernaAdditionalParameters { get; set; }

    [Option("maven-parameters", HelpText = "Parameters to be passed to maven package manager directly", Required = false)]
    string MavenAdditionalParameters { get; set; }

    [Option("npm-parameters", HelpText = "Parameters to be passed to npm package manager directly", Required = false)]
    string NpmAdditionalParameters { get; set; }

    [Option("nuget-parameters", HelpText = "Parameters to be passed to nuget package manager directly", Required = false)]
    string NugetAdditionalParameters { get; set; }

    [Option("pip-parameters", HelpText = "Parameters to be passed to pip package manager directly", Required = false)]
    string PipAdditionalParameters { get; set; }

    [Option("sbt-parameters", HelpText = "Parameters to be passed to sbt package manager directly", Required = false)]
    string SbtAdditionalParameters { get; set; }

    [Option("yarn-parameters", HelpText = "Parameters to be passed to yarn package manager directly", Required = false)]
    string YarnAdditionalParameters { get; set; }

    [Option("ivy-parameters", HelpText = "Parameters to be passed to ivy package manager directly", Required = false)]
    string IvyAdditionalParameters { get; set; }

    [Option("cocoapods-parameters", HelpText = "Parameters to be passed to cocoapods package manager directly", Required = false)]
    string CocoaPodsAdditionalParameters { get; set; }

    [Option("poetry-parameters", HelpText = "Parameters to be passed to poetry package manager directly", Required = false)]
    string PoetryAdditionalParameters {  get; set; }

    /// <summary>
    /// The Gradle scope and module lists are split on commas. For example, "--gradle-exclude-scopes
    /// test,compileOnly" yields the two entries "test" and "compileOnly".
    /// </summary>
    [Option("gradle-dev-scopes", HelpText = "Gradle user defined dev dependencies scopes", Required = false, Separator = ',')]
    ICollection<string> GradleDevDependenciesScopes { get; set; }

    [Option("gradle-plugin-scopes", HelpText = "Gradle user defined plugin scopes", Required = false, Separator = ',')]
    ICollection<string> GradlePluginDependenciesScopes { get; set; }

    [Option("gradle-include-scopes", HelpText = "Gradle dependencies included scopes", Required = false, Separator = ',')]
    ICollection<string> GradleIncludeScopes { get; set; }

    [Option("gradle-exclude-scopes", HelpText = "Gradle dependencies excluded scopes", Required = false, Separator = ',')]
    ICollection<string> GradleExcludedScopes { get; set; }

    [Option("gradle-ignore-modules", HelpText = "Gradle excluded project submodules", Required = false, Separator = ',')]
    ICollection<string> GradleModulesToIgnore { get; set; }

    [Option("gradle-include-modules", HelpText = "Gradle include project submodules", Required = false, Separator = ',')]
    ICollection<string> GradleModulesToInclude { get; set; }

    /// <summary>
    /// Unlike the parameter strings above, these three paths are declared nullable, which marks
    /// unset as an expected state.
    /// </summary>
    [Option("nugetcli-path", HelpText = "Path to nuget cli executable", Required = false)]
    string? NugetCliPath { get; set; }

    [Option("ivy-report-target", HelpText = "Ivy Report target to generate the report files", Required = false)]
    string? IvyReportTarget { get; set; }

    [Option("ivy-report-files-dir", HelpText = "Ivy Directory which will hold the report files", Required = false)]
    string? IvyReportFilesDir { get; set; }

    [Option("netrc-path", HelpText = "Path to custom .netrc file", Required = false)]
    string NetRcPath { get; set; }
}
