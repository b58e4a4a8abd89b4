/*
 * Shared string constants used as metric names, so that every emitter uses one spelling.
 */
namespace Peldera.SourceResolver.Infrastructure.MetricsCollectors
{
    public static class MetricNames
    {
        /// <summary>
        /// Durations of the whole scan and of each analysis and resolution stage.
        /// </summary>
        public const string ProjectScanTime = "ScanTime";
        public const string FolderAnalyzerTime = "FolderAnalyzer";
        public const string TopologyResolveOptionsAnalyzerTime = "TopologyResolveOptionsAnalyzer";
        public const string ResolveOptionsAnalyzerTime = "DependencyResolveOptionsAnalyzer";
        public const string PackageManagerResolveOptionsAnalyzerTime = "ResolveOptionsAnalyzerPM";
        public const string TopologyResolverTime = "TopologyResolver";
        public const string DependencyResolverTime = "DependencyResolver";
        /// <summary>
        /// Error counters for timeouts, general failures and failures inside a package manager.
        /// </summary>
        public const string TimeoutError = "TimeoutError";
        public const string GeneralError = "GeneralError";
        public const string PackageManagerError = "ErrorInPM";
        /// <summary>
        /// The per-manifest outcome, followed by counts of manifest files found, ignored, and with
        /// or without results.
        /// </summary>
        public const string ManifestFileResolverStatus = "ManifestFileResolverStatus";
        public const string ManifestFilesFound = "ManifestFilesFound";
        public const string ManifestFilesIgnored = "ManifestFilesIgnored";
        public const string ManifestFilesWithResults = "ManifestFilesWithResults";
        public const string ManifestFilesWithoutResults = "ManifestFilesWithoutResults";
        /// <summary>
        /// Dependency counts, overall and per manifest file, split into dev, private and container
        /// dependencies.
        /// </summary>
        public const string DependenciesFound = "DepsFound";
        public const string DependenciesFromManifestFile = "DepsFromManifestFile";
        public const string DevDependenciesFromManifestFile = "DevDepsFromManifestFile";
        public const string PrivateDependenciesFromManifestFile = "PrivateDepsFromManifestFile";
        public const string ContainerDependenciesFound = "ContainerDepsFound";
        public const string ExpectedExecutionTime = "ExpectedExecutionTime";

        /// <summary>
        /// The emitted string differs from the identifier, so searches over recorded metrics must
        /// use the string value.
        /// </summary>
        public const string ElapsedTimeToInitialize = "ElapsedTimeStartingPackageManagerContainer";
    }
}
