using System.Collections.Generic;

namespace Peldera.SourceResolver.Npm.Models
{
    /// <summary>
    /// One node of the npm ls tree; nested Dependencies make it recursive.
    /// </summary>
    public sealed class PackageLockDependency
    {
        /// <summary>
        ///     The nested dependencies
        /// </summary>
        public Dictionary<string, PackageLockDependency> Dependencies { get; set; }

        /// <summary>
        ///    Dev dependency
        /// </summary>
        public bool Dev { get; set; }

        /// <summary>
        ///     The integrity hash.
        /// </summary>
        public string Integrity { get; set; }

        /// <summary>
        ///    The "resolved" tag from the dependency, if any.
        /// </summary>
        public string Resolved { get; set; }

        /// <summary>
        ///     The nested requires node, if any used by the verification library, but is not being used in the implementation.
        /// </summary>
        public Dictionary<string, string> Requires { get; set; }

        /// <summary>
        ///     The version tag of the dependency package.
        /// </summary>
        public string Version { get; set; }
        
        /// <summary>
        /// Used when npm fails to find the package with the version specified
        /// </summary>
        public bool Missing { get; set; }

        /// <summary>
        /// Both collections start empty so callers can read or add without null checks when the
        /// JSON omits them.
        /// </summary>
        public PackageLockDependency()
        {
            Requires = new Dictionary<string, string>();
            Dependencies = new Dictionary<string, PackageLockDependency>();
        }
    }
}
