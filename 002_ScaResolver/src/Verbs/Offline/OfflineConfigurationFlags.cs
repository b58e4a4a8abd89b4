/*
 * Defines the 'offline' command-line verb, whose parsed values
 * OfflineExecutionModeExtensions.HandleConfigurationFlags merges with the configuration file into
 * an offline ScaResolverConfiguration. It implements no SCA cloud or report interface, so unlike
 * the online verb it exposes no cloud credentials, upload or report settings. Only the three
 * result-path options carry Option attributes in this class, and the other groups are passed whole
 * to the shared Handle extension methods.
 */
using CommandLine;
using ScaResolver.CommandLineArgs.CloudConfiguration;
using ScaResolver.CommandLineArgs.GeneralConfigurations;
using ScaResolver.CommandLineArgs.PackageManagers;
using Serilog.Events;
using System.Collections.Generic;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace ScaResolver.Verbs.Offline;

/// <summary>
/// Offline execution mode configuration flags
/// </summary>
[Verb("offline", isDefault: false, HelpText = "Resolves the dependencies locally without using the cloud.")]
public sealed class OfflineConfigurationFlags :
    ISastConfigurationFlags,
    IScanConfigurationFlags,
    IPackageManagersConfigurationFlags,
    ICommonConfigurationFlags
{
    #region file configurations

    /// <summary>
    /// The flag value wins over the configuration file; a directory gets a generated
    /// '&lt;project&gt;-sca-&lt;timestamp&gt;.json' file, and a blank result from both sources
    /// makes the conversion throw ArgumentException.
    /// </summary>
    [Option('r', "resolver-result-path", HelpText = "Path to directory/file to save ScaResolver results")]
    public string ResolverResultPath { get; set; }

    /// <summary>
    /// Read only when container scanning is enabled; with neither this flag nor the file set, a
    /// containers file name is generated next to or inside the resolver result path.
    /// </summary>
    [Option("containers-result-path", HelpText = "Path to directory/file to save containers results")]
    public string ContainersResultPath { get; set; }

    /// <summary>
    /// Read only when the built configuration has a SAST server; then a blank value from both
    /// sources throws, and a directory gets a '-sast-' file name.
    /// </summary>
    [Option("sast-result-path", HelpText = "Path to directory/file to save SAST results")]
    public string SastResultPath { get; set; }

    #endregion

    #region sast configurations

    /// <summary>
    /// These SAST values go to HandleSastConfiguration, which receives the flags together with the
    /// configuration file.
    /// </summary>
    public string SastUserName { get; set; }

    public string SastPassword { get; set; }

    public string SastProjectId { get; set; }
    public string SastProjectName { get; set; }

    public string SastServer { get; set; }

    #endregion

    #region scan input configurations

    public string ScanPath { get; set; }
    public string ExcludePatterns { get; set; }

    public bool OverrideDefaultExcludes { get; set; }

    public bool IgnoreDevDependencies { get; set; }

    public bool IgnoreTestDependencies { get; set; }

    public ICollection<string> ExtractArchives { get; set; }
    public int ExtractDepth { get; set; }

    #endregion

    #region containers configurations

    /// <summary>
    /// The built configuration's EnableContainerScan, not this property directly, decides whether a
    /// containers result path is computed.
    /// </summary>
    public bool EnableContainerScan { get; set; }
    public ICollection<string> ContainersImages { get; set; }
    public string ContainersImagesCacheDirectory { get; set; }

    #endregion

    #region private dependency configurations

    public string PrivateDependencyType { get; set; }
    public string PrivateDependencyName { get; set; }
    public string PrivateDependencyVersion { get; set; }

    #endregion

    #region package managers configurations

    public PythonVersion? PythonVersion { get; set; }
    public string BowerAdditionalParameters { get; set; }
    public string ComposerAdditionalParameters { get; set; }
    public string GradleAdditionalParameters { get; set; }
    public string LernaAdditionalParameters { get; set; }
    public string MavenAdditionalParameters { get; set; }
    public string NpmAdditionalParameters { get; set; }
    public string NugetAdditionalParameters { get; set; }
    public string PipAdditionalParameters { get; set; }
    public string SbtAdditionalParameters { get; set; }
    public string YarnAdditionalParameters { get; set; }
    public string IvyAdditionalParameters { get; set; }
    public string CocoaPodsAdditionalParameters { get; set; }
    public string PoetryAdditionalParameters { get; set; }
    public ICollection<string> GradleDevDependenciesScopes { get; set; }
    public ICollection<string> GradlePluginDependenciesScopes { get; set; }
    public ICollection<string> GradleIncludeScopes { get; set; }
    public ICollection<string> GradleExcludedScopes { get; set; }
    public ICollection<string> GradleModulesToIgnore { get; set; }
    public ICollection<string> GradleModulesToInclude { get; set; }
    public string NugetCliPath { get; set; }
    public string NetRcPath { get; set; }
    public string IvyReportTarget { get; set; }
    public string IvyReportFilesDir { get; set; }

    #endregion

    #region general configurations

    /// <summary>
    /// Prefixes generated result file names; when null, 'project-name' is used, as in
    /// 'project-name-sca-&lt;yyyyMMdd-HHmmssfff&gt;.json'.
    /// </summary>
    public string ProjectName { get; set; }

    public string LogsDirectory { get; set; }

    public LogEventLevel? LogLevel { get; set; }

    public bool IsQuiet { get; set; }

    public string ConfigFileLocation { get; set; }

    public bool BypassExitCode { get; set; }

    public ICollection<string> Proxies { get; set; }

    public bool BreakOnManifestFailure { get; set; }

    public bool DisableParameterSanitization { get; set; }

    #endregion
}
