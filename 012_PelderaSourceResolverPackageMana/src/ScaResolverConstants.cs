/*
 * Holds the two result file names and wraps each one in a ScanFilePattern.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;

namespace Peldera.SourceResolver.PackageManagersDomain
{
    public static class ScaResolverConstants
    {
        public const string TopologyResults = ".cxsca-topology-results.json";
        public const string DependencyResults = ".cxsca-results.json";
        /// <summary>
        /// These are expression-bodied, so every read builds a new ScanFilePattern from the name.
        /// </summary>
        public static ScanFilePattern TopologyResultsPattern => new(TopologyResults);
        public static ScanFilePattern DependencyResultsPattern => new(DependencyResults);
    }
}
