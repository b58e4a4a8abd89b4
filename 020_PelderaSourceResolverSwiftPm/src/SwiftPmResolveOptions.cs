/*
 * Per-file options telling the SwiftPM resolver what to do with one manifest.
 */
using Peldera.SourceResolver.Infrastructure;
using Peldera.SourceResolver.PackageManagersDomain.Models;

namespace Peldera.SourceResolver.SwiftPm
{
    public sealed class SwiftPmResolveOptions : ResolveOptions
    {
        public string ManifestFile { get; }
        public string LockFile { get; }
        public bool ShouldBeIgnored { get; }
        public bool ShouldExecuteCommand { get; }

        /// <summary>
        /// The resolver name passed to the base matches the named registration of
        /// SwiftDependencyResolver; by default the command runs, no lock file is set and nothing is
        /// ignored.
        /// </summary>
        public SwiftPmResolveOptions(string manifestFile, string? lockFile = null, bool shouldBeIgnored = false, bool shouldExecuteCommand = true) : base(DependencyType.SWIFTPM, "SwiftDependencyResolver")
        {
            ManifestFile = manifestFile;
            LockFile = lockFile;
            ShouldBeIgnored = shouldBeIgnored;
            ShouldExecuteCommand = shouldExecuteCommand;
        }
    }
}
