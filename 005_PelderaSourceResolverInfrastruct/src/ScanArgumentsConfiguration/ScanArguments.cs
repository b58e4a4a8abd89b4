/*
 * Mutable set of per-scan settings: identifiers, exclusion patterns, per-ecosystem options,
 * proxies, environment variables and container settings. Most collections and flags get defaults
 * at construction, and the scan and project ids start as new random Guids. Members marked
 * JsonIgnore are skipped by System.Text.Json. The execution id, sandbox flag and sanitization flag
 * are therefore neither written nor read, and they keep their defaults after deserialization.
 */
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using Peldera.Infra;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Infrastructure.ProjectContextConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;

public sealed class ScanArguments : IScanArguments
{
    [JsonIgnore]
    private string _internalExecutionId;

    /// <summary>
    /// Each new instance gets fresh random Guids, so two default instances differ unless these ids
    /// are set.
    /// </summary>
    public Guid ScanId { get; set; } = Guid.NewGuid();
    public Guid ProjectId { get; set; } = Guid.NewGuid();
    public string TenantId { get; set; } = "0";
    public ScanFilePattern ExcludePatterns { get; set; } = new ScanFilePattern();
    public bool ShouldResolveDependenciesLocally { get; set; } = true;
    public Uri? ProjectDownloadUrl { get; set; }
    public bool IgnoreDevDependencies { get; set; }
    public bool IgnoreTestDependencies { get; set; }
    public bool ShouldUseHoistFlagWhenUseLerna { get; set; } = true;
    public bool ShouldResolvePartialResults { get; set; } = true;
    public string? NpmPartialResultsFallbackScriptPath { get; set; }
    public ICollection<string>? ExtractArchives { get; set; }
    public int? ExtractDepth { get; set; }
    public ICollection<string>? GradleExcludedScopes { get; set; }
    public ICollection<string>? GradleIncludedScopes { get; set; }
    public ICollection<string>? GradleDevDependenciesScopes { get; set; }
    public ICollection<string>? GradleModulesToIgnore { get; set; }
    public ICollection<string>? GradleModulesToInclude { get; set; }
    public ICollection<string>? GradlePluginDependenciesScopes { get; set; }
    public string? PipDepTreeVersion { get; set; }

    /// <summary>
    /// Starts as an empty read-only map, so entries can only be changed by replacing the whole
    /// dictionary.
    /// </summary>
    public IReadOnlyDictionary<string, PythonVersion> ProjectRelativePathsToPythonVersionsMapping { get; set; } =
        new ReadOnlyDictionary<string, PythonVersion>(new Dictionary<string, PythonVersion>());

    public IDictionary<string, string> EnvironmentVariables { get; set; } = new Dictionary<string, string>();
    public string? GraphvizVersion { get; set; }
    public string? NugetCliPath { get; set; }
    public string? IvyReportTarget { get; set; }
    public string? IvyReportFilesDir { get; set; }
    public bool ShouldUseNewTreeStructure { get; set; }

    /// <summary>
    /// Holds at most one extra argument string per dependency type.
    /// </summary>
    public IDictionary<DependencyType, string> AdditionalScanArguments { get; set; } =
        new Dictionary<DependencyType, string>();

    /// <summary>
    /// Keyed by proxy type, so at most one proxy is held per type.
    /// </summary>
    public IDictionary<ProxyType, Proxy> Proxies { get; set; } = new Dictionary<ProxyType, Proxy>();
    public ICollection<string>? ContainersImages { get; set; }
    public bool EnableContainerScan { get; set; } = true;
    public string? ContainersImagesCachePath { get; set; }
    public bool OverrideDefaultExcludePattern { get; set; }
    public int ScanTimeoutInSeconds { get; set; }
    public bool UsingDeprecatedConfigurationIni { get; set; }
    public string? NetRcPath { get; set; }

    /// <summary>
    /// Unlike the other optional collections, which start as null, this one starts as an empty
    /// dictionary.
    /// </summary>
    public IDictionary<string, ICollection<string>>? AdditionalManifestPatterns { get; set; } =
        new Dictionary<string, ICollection<string>>();

    public DateTime RequestTimestampUtc { get; set; }

    [JsonIgnore]
    public string InternalExecutionId
    {
        get
        {
            // Creates an id on the first read while it is null or empty, for example
            // "k3x9-a0bq-7z", and keeps it for later reads. Assigning null or an empty string
            // makes the next read generate a new id.
            if (_internalExecutionId.IsNullOrEmpty())
            {
                _internalExecutionId = InternalExecutionIdGenerator.GenerateInternalExecutionId();
            }

            return _internalExecutionId;
        }
        set => _internalExecutionId = value;
    }

    [JsonIgnore]
    public bool UsingSandbox { get; set; }

    [JsonIgnore]
    public bool ParameterSanitization { get; set; }
}
