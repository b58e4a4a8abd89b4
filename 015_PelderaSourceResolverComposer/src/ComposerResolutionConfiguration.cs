/*
 * Declares composer.json and composer.lock as the file patterns this resolution module accepts.
 */
using Peldera.SourceResolver.Infrastructure.ScanConfiguration;
using Peldera.SourceResolver.PackageManagersDomain.DependencyResolution;

namespace Peldera.SourceResolver.Composer
{
    public class ComposerResolutionConfiguration : IResolutionConfiguration
    {
        /// <summary>
        /// A new pattern object is created on every read.
        /// </summary>
        public ScanFilePattern SupportedFilePatterns => new ScanFilePattern("composer.json", "composer.lock");
    }
}
