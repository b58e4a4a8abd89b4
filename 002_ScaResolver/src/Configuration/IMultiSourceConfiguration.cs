/*
 * Lists the settings that can come from more than one source, such as flags and the configuration
 * file. These include the project and exclusion rules, logging, the severity threshold, SCA and
 * SAST credentials and endpoints, result paths, and private package identity. DefaultValue
 * attributes from System.ComponentModel are metadata only; a property does not take that value
 * unless some code reads the attribute and applies it.
 */
using System.ComponentModel;
using Serilog.Events;
using Peldera.SourceResolver.Infrastructure;
using ScanArgumentsConfiguration = Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

namespace ScaResolver.Configuration;

public interface IMultiSourceConfiguration
{
    string ProjectName { get; }

    [DefaultValue("")]
    string? ExcludePatterns { get; }

    bool OverrideDefaultExcludes { get; }

    [DefaultValue(LogEventLevel.Information)]
    LogEventLevel LogLevel { get; }

    /// <summary>
    /// Defaults to None when neither the flag nor the file gives it.
    /// </summary>
    [DefaultValue(SeverityThreshold.None)]
    SeverityThreshold SeverityThreshold { get; }

    /// <summary>
    /// Username and Password are filled by the SCA merge step only when SsoProviderName is null or
    /// empty, so they can be unset when single sign-on is used.
    /// </summary>
    string Account { get; }
    string Username { get; }
    string Password { get; }
    string? SsoProviderName { get; }

    [DefaultValue("https://platform.vendor.example")]
    string AuthenticationServerUrl { get; }

    [DefaultValue("https://sca.vendor.example")]
    string ScaAppUrl { get; }

    [DefaultValue("https://api-sca.vendor.example")]
    string? ServerUrl { get; }

    string? SaveEvidencePath { get; }
    string? ContainersResultPath { get; }

    /// <summary>
    /// Nullable even though it has a default, so a loader may still leave it null if it applies no
    /// defaults.
    /// </summary>
    [DefaultValue("cache")]
    string? ContainersImagesCacheDirectory { get; }
    string ResolverResultPath { get; }
    string SastResultPath { get; }
    string? ManifestsPath { get; }
    bool DisableEvidenceCloudAnalysis { get; }
    ScanArgumentsConfiguration.PythonVersion? PythonVersion { get; }

    [DefaultValue(false)]
    bool IgnoreDevDependencies { get; }

    [DefaultValue(false)]
    bool IgnoreTestDependencies { get; }

    string SastUserName { get; }
    string SastPassword { get; }
    string SastProjectId { get; }
    string SastProjectName { get; }
    string SastServer { get; }
    string NugetCliPath { get; }
    string NetRcPath { get; }
    string? PrivateDependencyType { get; }
    string? PrivateDependencyName { get; }
    string? PrivateDependencyVersion { get; }
}
