/*
 * Defines the 'upload' verb, which works from saved result files rather than scan inputs: it
 * implements no scan, container or package manager interface. Its path options name existing files
 * to read, and UploadExecutionModeExtensions.HandleConfigurationFlags merges them with the
 * configuration file into the upload configuration.
 */
using CommandLine;
using ScaAppClient.ServiceClients.ReportExporter.Enums;
using ScaResolver.CommandLineArgs.CloudConfiguration;
using ScaResolver.CommandLineArgs.GeneralConfigurations;
using ScaResolver.CommandLineArgs.Reports;
using Serilog.Events;
using System.Collections.Generic;

namespace ScaResolver.Verbs.Upload;

/// <summary>
/// Upload execution mode configuration flags
/// </summary>
[Verb("upload", isDefault: false, HelpText = "Send the resolved dependencies to the cloud.")]
public sealed class UploadConfigurationFlags :
    IScaConfigurationFlags,
    ISastConfigurationFlags,
    IReportsConfigurationFlags,
    ICommonConfigurationFlags
{
    #region File Configurations
    /// <summary>
    /// Required: the flag wins over the configuration file, the resolved path must name an existing
    /// file or an ArgumentException is thrown, and absence from both sources also throws.
    /// </summary>
    [Option('r', "resolver-result-path", HelpText = "Path to the file to read ScaResolver results")]
    public string ResolverResultPath { get; set; }
    #endregion

    #region Scans configuration

    /// <summary>
    /// When neither this flag nor the file sets it, the first file whose name contains 'container'
    /// in the resolver result file's folder is used, or null if none matches.
    /// </summary>
    [Option("containers-result-path", HelpText = "Path to the file to read containers results")]
    public string ContainersResultPath { get; set; }

    /// <summary>
    /// When set by either source it must be an existing file, and the SAST server settings are then
    /// skipped; when empty, HandleSastConfiguration runs instead.
    /// </summary>
    [Option("sast-result-path", HelpText = "Path to the file to read SAST results")]
    public string SastResultPath { get; set; }

    /// <summary>
    /// Turned into an absolute path without checking that it exists; a value missing from both
    /// sources becomes an empty string.
    /// </summary>
    [Option("manifests-path", HelpText = "If set, the manifest files in the path will be uploaded")]
    public string ManifestsPath { get; set; }

    #endregion

    #region sca configurations

    public string ScaAppUrl { get; set; }

    public string ServerUrl { get; set; }

    public string AuthenticationServerUrl { get; set; }

    public string Account { get; set; }

    public string Username { get; set; }

    public string Password { get; set; }

    public ICollection<string> ProjectTeams { get; set; }

    public ICollection<string> ProjectTags { get; set; }

    public ICollection<string> ScanTags { get; set; }

    public SeverityThreshold? SeverityThreshold { get; set; }

    public string SsoProviderName { get; set; }

    #endregion

    #region Sast configurations

    public string SastUserName { get; set; }

    public string SastPassword { get; set; }

    public string SastProjectId { get; set; }
    public string SastProjectName { get; set; }

    public string SastServer { get; set; }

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
