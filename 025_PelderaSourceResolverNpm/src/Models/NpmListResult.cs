using System.Collections.Generic;

namespace Peldera.SourceResolver.Npm.Models
{
    /// <summary>
    /// Top-level result of npm ls JSON, keyed by package name.
    /// </summary>
    public class NpmListResult
    {
        /// <summary>
        /// The dependencies found by npm.
        /// </summary>
        public Dictionary<string, PackageLockDependency> Dependencies { get; set; } = new();
    }
}
