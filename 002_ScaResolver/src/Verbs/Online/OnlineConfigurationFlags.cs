/*
 * Defines the 'online' command-line verb, which the parser picks when no verb is named, and
 * gathers option groups for SCA cloud access, SAST, scan input, containers, private dependencies,
 * package managers, reports and general settings.
 * OnlineExecutionModeExtensions.HandleConfigurationFlags passes it to each shared handler and then
 * maps the four scan options declared here itself. Those four are the only properties with Option
 * attributes in this class.
 */
using CommandLine;
using ScaAppClient.ServiceClients.ReportExporter.Enums;
using ScaResolver.CommandLineArgs.CloudConfiguration;
using ScaResolver.CommandLineArgs.GeneralConfigurations;
using ScaResolver.CommandLineArgs.PackageManagers;
using ScaResolver.CommandLineArgs.Reports;
using Serilog.Events;
using System.Collections.Generic;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace ScaResolver.Verbs.Online;

/// <summary>
/// Online execution mode configuration flags
/// </summary>
[Verb("online", isDefault: true, HelpText = "Resolves the dependencies locally and upload the results to the cloud.")]
public class OnlineConfigurationFlags :
    IScaConfigurationFlags,
    ISastConfigurationFlags,
    IScanConfigurationFlags,
    IPackageManagersConfigurationFlags,
    IReportsConfigurationFlags,
    ICommonConfigurationFlags
{
    #region scan configurations

    /// <summary>
    /// Copied to the configuration as is, without consulting the configuration file, so the file
    /// cannot turn it on.
    /// </summary>
    [Option("no-upload-manifest", HelpText = "If set, manifest files won't be uploaded")]
    public bool NoUploadManifest { get; set; }

    /// <summary>
    /// Merged with the file value, flag first; a path naming an existing directory or ending in a
    /// separator gets 'evidence-&lt;timestamp&gt;.json' appended, while a '.json' name or other
    /// file name is kept. Relative paths stay relative, since no full-path conversion is done.
    /// </summary>
    [Option("save-evidence-path", HelpText = "Path to the file to save evidence results")]
    public string SaveEvidencePath { get; set; }

    /// <summary>
    /// Unlike offline mode, this is computed whether or not container scanning is enabled, by the
    /// same rule as SaveEvidencePath with a 'containers-' prefix and no fallback to another path.
    /// </summary>
    [Option("containers-result-path", HelpText = "Path to the file to save containers results")]
    public string ContainersResultPath { get; set; }

    /// <summary>
    /// Merged through Or with false as the default, so a set flag forces true while an unset flag
    /// yields the configuration file's value; for example, flag false and file true gives true.
    /// </summary>
    [Option('l', "disable-cloud-analysis", HelpText = "Disables the evidence analysis in cloud")]
    public bool DisableEvidenceCloudAnalysis { get; set; }

    #endregion

    #region sca configurations

    /// <summary>
    /// The SCA cloud values below go to HandleScaConfiguration, which receives these flags with the
    /// configuration file.
    /// </summary>
    public string ScaAppUrl { get; set; }

    public string ServerUrl { get; set; }

    public string AuthenticationServerUrl { get; set; }

    public string Account { get; set; }

    public string Username { get; set; }

    public string Password { get; set; }

    public ICollection<string> ProjectTeams { get; set; }

    public ICollection<string> ProjectTags { get; set; }

    public ICollection<string> ScanTags { get; set; }

    /// <summary>
    /// Nullable, so an absent value is distinguishable from every threshold level that
    /// ScanRiskCalculator compares against report counts.
    /// </summary>
    public SeverityThreshold? SeverityThreshold { get; set; }

    public string SsoProviderName { get; set; }

    #endregion

    #region Sast configurations

    /// <summary>
    /// SAST values go to HandleSastConfiguration, which always runs in online mode, unlike upload
    /// mode where a SAST result file skips it.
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
    public string IvyReportTarget { get; set; }
    public string IvyReportFilesDir { get; set; }
    public string NetRcPath { get; set; }

    #endregion

    #region report configurations

    public string ReportPath { get; set; }

    public ICollection<ReportType> ReportType { get; set; }

    public ICollection<ReportContent> ReportContent { get; set; }

    public ICollection<ReportExtension> ReportExtension { get; set; }

    #endregion

    #region general configurations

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
