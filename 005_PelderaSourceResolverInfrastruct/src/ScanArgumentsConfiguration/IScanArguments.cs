/*
 * Carries the options for one scan: identifiers, exclusion patterns, dependency filters,
 * per-ecosystem settings, proxies, container images, download location and timing. Json.NET
 * attributes decide which members are serialized.
 */
using System;
using System.Collections.Generic;
using Peldera.SourceResolver.Infrastructure.HttpRequests;
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Newtonsoft.Json;

namespace Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration
{
    public interface IScanArguments
    {
        /// <summary>
        /// Skipped by Json.NET, so it is absent from serialized arguments and is not filled on
        /// deserialization.
        /// </summary>
        [JsonIgnore]
        string InternalExecutionId { get; set; }

        Guid ProjectId { get; set; }

        Guid ScanId { get; set; }

        string TenantId { get; set; }

        ScanFilePattern ExcludePatterns { get; set; }

        bool IgnoreDevDependencies { get; set; }

        bool IgnoreTestDependencies { get; set; }

        bool ShouldResolveDependenciesLocally { get; set; }

        string NpmPartialResultsFallbackScriptPath { get; set; }

        IDictionary<string, string> EnvironmentVariables { get; set; }

        bool ShouldUseHoistFlagWhenUseLerna { get; set; }

        bool ShouldResolvePartialResults { get; set; }

        /// <summary>
        /// Maps project-relative paths to a Python major version.
        /// </summary>
        IReadOnlyDictionary<string, PythonVersion> ProjectRelativePathsToPythonVersionsMapping { get; set; }

        /// <summary>
        /// Extra per-ecosystem arguments, keyed by dependency type; an ecosystem without an entry
        /// has no extra arguments.
        /// </summary>
        IDictionary<DependencyType, string> AdditionalScanArguments { get; set; }

        public ICollection<string> ExtractArchives { get; set; }

        /// <summary>
        /// Nullable, so an unset depth stays distinct from zero.
        /// </summary>
        public int? ExtractDepth { get; set; }

        public ICollection<string> GradleExcludedScopes { get; set; }

        public ICollection<string> GradleIncludedScopes { get; set; }

        public ICollection<string> GradleDevDependenciesScopes { get; set; }

        public ICollection<string> GradleModulesToIgnore { get; set; }

        public ICollection<string> GradlePluginDependenciesScopes { get; set; }

        public ICollection<string> GradleModulesToInclude { get; set; }

        /// <summary>
        /// One proxy per scheme, keyed by HTTP or HTTPS.
        /// </summary>
        IDictionary<ProxyType, Proxy> Proxies { get; set; }

        string PipDepTreeVersion { get; set; }

        string GraphvizVersion { get; set; }

        string NugetCliPath { get; set; }

        string IvyReportTarget { get; set; }

        string IvyReportFilesDir { get; set; }

        bool ShouldUseNewTreeStructure { get; set; }

        bool EnableContainerScan { get; set; }

        ICollection<string> ContainersImages { get; set; }

        string ContainersImagesCachePath { get; set; }

        bool OverrideDefaultExcludePattern { get; set; }

        /// <summary>
        /// Source of the project archive that the downloader fetches before resolution.
        /// </summary>
        Uri ProjectDownloadUrl { get; set; }
        int ScanTimeoutInSeconds { get; set; }
        bool UsingDeprecatedConfigurationIni { get; set; }

        string NetRcPath { get; set; }

        /// <summary>
        /// The downloader measures time-to-start from this value; the default DateTime yields a
        /// zero elapsed time.
        /// </summary>
        DateTime RequestTimestampUtc { get; set; }

        IDictionary<string, ICollection<string>> AdditionalManifestPatterns { get; set; }

        /// <summary>
        /// Also excluded from serialization, like InternalExecutionId.
        /// </summary>
        [JsonIgnore]
        bool UsingSandbox { get; set; }

        bool ParameterSanitization { get; set; }
    }
}
