namespace Peldera.SourceResolver.Npm {
    /// <summary>
    /// File names the npm resolver looks for in a project folder, covering npm lock, shrinkwrap,
    /// config and yarn lock files.
    /// </summary>
    public static class Constants {

        /// <summary>
        /// The manifest file name.
        /// </summary>
        public const string ManifestFileName = "package.json";

        /// <summary>
        /// The lock file name.
        /// </summary>
        public const string LockFileName = "package-lock.json";

        /// <summary>
        /// The shrinkwrap file name.
        /// </summary>
        public const string ShrinkwrapFileName = "npm-shrinkwrap.json";

        /// <summary>
        /// The configuration file name.
        /// </summary>
        public const string ConfigurationFileName = ".npmrc";

        /// <summary>
        /// The yarn lock file name.
        /// </summary>
        public const string YarnLockFileName = "yarn.lock";
    }
}
